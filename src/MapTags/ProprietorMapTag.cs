/*
 * Tags a proprietor sim on the map and describes the venue where that sim works. Every property
 * follows the same chain: Target as Sim, then its assigned role as Proprietor, then the
 * role-giving object, falling back to a default when any link is missing. IsActive and FilterType
 * depend on whether the venue's lot is a performance career location, and IsActive also depends on
 * whether the clock lies inside the role's hours. Hours turns those same role times into start and
 * end dates anchored to the current day.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    public class ProprietorMapTag : MapTag
    {
        protected ProprietorMapTag()
        {
        }

        public ProprietorMapTag(Actors.Sim target, Actors.Sim owner) : base(target, owner)
        {
            mType = MapTagType.Proprietor;
        }

        public override bool IsActive
        {
            get
            {
                // True only when all of these hold: the target is a sim holding a Proprietor role,
                // whose role giver is both a GameObject and an IRoleGiverExtended, whose lot is a
                // performance career location, and the current time lies between the role's start
                // and end hours. Any failed check gives false.
                Actors.Sim sim = this.Target as Actors.Sim;
                if (sim != null)
                {
                    Proprietor proprietor = sim.SimDescription.AssignedRole as Proprietor;
                    if (proprietor != null)
                    {
                        GameObject obj2 = proprietor.RoleGivingObject as GameObject;
                        IRoleGiverExtended extended = proprietor.RoleGivingObject as IRoleGiverExtended;
                        if (((obj2 != null) && (extended != null)) && Occupation.IsLotAPerformanceCareerLocation(obj2.LotCurrent))
                        {
                            float num;
                            float num2;
                            // num is the start hour and num2 the end hour of the role, and both
                            // feed the clock test below.
                            extended.GetRoleTimes(out num, out num2);
                            if (SimClock.IsTimeBetweenTimes(num, num2))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        public override MapTagFilterType FilterType
        {
            get
            {
                // Starts from the base flags and only ever adds to them, so a venue tag keeps its
                // base filters as well.
                MapTagFilterType filterType = base.FilterType;
                Actors.Sim target = this.Target as Actors.Sim;
                if (target != null)
                {
                    Proprietor assignedRole = target.SimDescription.AssignedRole as Proprietor;
                    if (assignedRole != null)
                    {
                        GameObject roleGivingObject = assignedRole.RoleGivingObject as GameObject;
                        if ((roleGivingObject != null) && ((roleGivingObject.LotCurrent != null) && Occupation.IsLotAPerformanceCareerLocation(roleGivingObject.LotCurrent)))
                        {
                            // Bitwise OR, so a base value of A becomes A | PerformanceVenues and
                            // the tag also appears under the performance venues filter.
                            filterType |= MapTagFilterType.PerformanceVenues;
                        }
                    }
                }
                return filterType;
            }
        }

        public override string HouseholdName
        {
            get
            {
                Actors.Sim target = this.Target as Actors.Sim;
                if (target != null)
                {
                    Proprietor assignedRole = target.SimDescription.AssignedRole as Proprietor;
                    if (assignedRole != null)
                    {
                        GameObject roleGivingObject = assignedRole.RoleGivingObject as GameObject;
                        // Both the role giver and its lot must exist, because the lot's name goes
                        // into the text.
                        if ((roleGivingObject != null) && (roleGivingObject.LotCurrent != null))
                        {
                            // The localized string receives the sim and the lot name, so this line
                            // names the proprietor together with the venue.
                            return Localization.LocalizeString("Gameplay/MapTags/MapTag:LotNameWithProprietor", new object[] { target, roleGivingObject.LotCurrent.Name });
                        }
                    }
                }
                return string.Empty;
            }
        }

        public override string LotName
        {
            get
            {
                Actors.Sim target = this.Target as Actors.Sim;
                if (target != null)
                {
                    Proprietor assignedRole = target.SimDescription.AssignedRole as Proprietor;
                    if (assignedRole != null)
                    {
                        GameObject roleGivingObject = assignedRole.RoleGivingObject as GameObject;
                        if (roleGivingObject != null)
                        {
                            // text starts empty, so a commercial subtype not listed below returns
                            // an empty name.
                            string text = string.Empty;
                            // The venue name comes from the lot's commercial subtype rather than
                            // the lot's own name.
                            switch (roleGivingObject.LotCurrent.CommercialLotSubType)
                            {
                                case CommercialLotSubType.kEP6_Bistro:
                                    text = Localization.LocalizeString("Gameplay/Excel/Venues/CommuntiyTypes:kEP6_Bistro", new object[0]);
                                    return text;
                                case CommercialLotSubType.kEP6_PerformanceClub:
                                    text = Localization.LocalizeString("Gameplay/Excel/Venues/CommuntiyTypes:kEP6_PerformanceClub", new object[0]);
                                    return text;
                                case CommercialLotSubType.kEP6_PrivateVenue:
                                    text = Localization.LocalizeString("Gameplay/Excel/Venues/CommuntiyTypes:kEP6_PrivateVenue", new object[0]);
                                    return text;
                                case CommercialLotSubType.kEP6_BigShow:
                                    text = Localization.LocalizeString("Gameplay/Excel/Venues/CommuntiyTypes:kEP6_BigShow", new object[0]);
                                    return text;
                                case CommercialLotSubType.kBigPark:
                                // The plain big park and all three EP10 big park variants share
                                // one localized name.
                                case CommercialLotSubType.kEP10_BigPark:
                                case CommercialLotSubType.kEP10_BigPark_Skating:
                                case CommercialLotSubType.kEP10_BigPark_Fitness:
                                    {
                                        text = Localization.LocalizeString("Gameplay/Excel/Venues/CommuntiyTypes:BigPark", new object[0]);
                                        return text;
                                    }
                            }
                            return text;
                        }
                    }
                }
                return string.Empty;
            }
        }

        public override string Hours
        {
            get
            {
                Actors.Sim target = this.Target as Actors.Sim;
                if (target != null)
                {
                    Proprietor assignedRole = target.SimDescription.AssignedRole as Proprietor;
                    if (assignedRole != null)
                    {
                        IRoleGiverExtended roleGivingObject = assignedRole.RoleGivingObject as IRoleGiverExtended;
                        if (roleGivingObject != null)
                        {
                            float num;
                            float num2;
                            roleGivingObject.GetRoleTimes(out num, out num2);
                            // Both dates start at midnight of the current weekday, counted in
                            // whole days, and the role's hours are then added to each.
                            DateAndTime thisDay = new DateAndTime(SimClock.ConvertToTicks((int)SimClock.DayToInt(SimClock.CurrentDayOfWeek), TimeUnit.Days));
                            DateAndTime time2 = new DateAndTime(SimClock.ConvertToTicks((int)SimClock.DayToInt(SimClock.CurrentDayOfWeek), TimeUnit.Days));
                            // Once the current hour has reached the end hour, the end moves a day
                            // later by adding 24. For a role from 18 to 2 at 20:00, 20 >= 2, so
                            // the start is day + 18 hours and the end is day + 26 hours, which is
                            // 2:00 the next day.
                            if (SimClock.HoursPassedOfDay >= num2)
                            {
                                thisDay = SimClock.Add(thisDay, TimeUnit.Hours, num);
                                time2 = SimClock.Add(time2, TimeUnit.Hours, (float)(num2 + 24f));
                            }
                            else
                            {
                                thisDay = SimClock.Add(thisDay, TimeUnit.Hours, num);
                                time2 = SimClock.Add(time2, TimeUnit.Hours, num2);
                            }
                            // Both dates are formatted with ToString and passed as the two
                            // arguments of the hours string.
                            return Localization.LocalizeString("Gameplay/MapTags/MapTag:ProprietorHours", new object[] { thisDay.ToString(), time2.ToString() });
                        }
                    }
                }
                // A sim with no Proprietor role, or with a role giver that cannot report times,
                // shows the base tag's hours.
                return base.Hours;
            }
        }
    }
}
