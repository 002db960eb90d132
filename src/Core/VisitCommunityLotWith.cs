/*
 * Lets a player pick sims to bring along on a community lot visit, then runs the normal visit with
 * those followers. The definition's Test and PopulatePieMenuPicker decide whether the option and
 * its picker are offered. Run turns the picked objects into followers and then hands control to
 * VisitCommunityLot.Run, whose own follower search runs only while mFollowers is null.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Roles;
using Sims3.SimIFace;
using Sims3.Gameplay.Socializing;
using Sims3.UI;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Services;
using Localization = Sims3.Gameplay.Utilities.Localization;

namespace Sims3.Gameplay.Core
{
    internal sealed class VisitCommunityLotWith : VisitCommunityLot, ISyncViaGroupId
    {
        public static readonly InteractionDefinition VisitWithSingleton = new VisitWithDefinition();

        protected override bool Run()
        {
            // This must come before base.Run. A non-null list here replaces the random household
            // follower selection. The NPC horse, dog-walk and grouping steps inside that selection
            // are skipped along with it.
            this.mFollowers = Terrain.GoHereWith.GetFollowersFromSelectedObjects(this.Actor, this.SelectedObjects);
            return base.Run();
        }

        private sealed class VisitWithDefinition : MetaInteractionScoredByVenue<Sim, Lot, VisitCommunityLotWith>
        {
            /// <summary>
            /// Label priority for a named lot is date, then pack, then generic group wording, or
            /// the plain "with" label when the sim is not in a group. For an unnamed lot it is date
            /// or group wording, or else a venue-type key with a "None" fallback. The pack flag
            /// comes from IsInGroupOrPackSituation; that call's return value is not used.
            /// </summary>
            protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
            {
                string lotName = target.Name;
                bool hasDate = false;
                bool hasPack = false;
                a.IsInGroupOrPackSituation(out hasPack);
                bool inGroupOrDate = a.IsInGroupOrDateSituation(out hasDate);
                if (!string.IsNullOrEmpty(lotName))
                {
                    if (inGroupOrDate)
                    {
                        if (hasDate)
                        {
                            return GroupingSituation.LocalizeString(a.IsFemale, "VisitNameLotWithDate", new object[] { lotName });
                        }
                        else if (hasPack)
                        {
                            return GroupingSituation.LocalizeString(a.IsFemale, "VisitNameLotWithPack", new object[] { lotName });
                        }
                        else
                        {
                            return GroupingSituation.LocalizeString(a.IsFemale, "VisitNameLotWith", new object[] { lotName });
                        }
                    }
                    else
                    {
                        return VisitCommunityLot.LocalizeString(a.IsFemale, "VisitNamedLotWith", new object[] { lotName });
                    }
                }
                else
                {
                    if (inGroupOrDate)
                    {
                        // An unnamed lot in a pack situation gets the plain group label, because
                        // pack wording exists only for named lots.
                        return GroupingSituation.LocalizeString(a.IsFemale, hasDate ? "VisitLotWithDate" : "VisitLotWith");
                    }
                    else
                    {
                        string venueType = "Gameplay/Core/VisitCommunityLotWith" + ":" + target.GetMetaAutonomyVenueType().ToString();
                        if (Localization.HasLocalizationString(venueType))
                        {
                            return Localization.LocalizeString(a.IsFemale, venueType);
                        }
                        else
                        {
                            return Localization.LocalizeString(a.IsFemale, "Gameplay/Core/VisitCommunityLotWith" + ":" + "None");
                        }
                    }
                }
            }

            /// <summary>
            /// After the shared tests, a sim already in a group qualifies at once. Otherwise at
            /// least one valid follower must exist, so the option is not offered when nobody can be
            /// picked.
            /// </summary>
            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (SharedVisitTests(a, target, isAutonomous) && SharedVisitVenueTests(a, target, ref greyedOutTooltipCallback))
                {
                    if (a.IsInGroupingSituation())
                    {
                        return true;
                    }
                    List<Sim> followers = Terrain.GoHereWith.GetValidFollowers(a, false);
                    if (followers.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// A sim already in a group gets no picker: both lists are null and there are zero
            /// selectable rows. Otherwise the picker lists the valid followers for the actor, with
            /// NumSelectableRows set to -1.
            /// </summary>
            public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
            {
                Sim actor = parameters.Actor as Sim;
                if (actor.IsInGroupingSituation())
                {
                    listObjs = null;
                    headers = null;
                    NumSelectableRows = 0;
                }
                else
                {
                    NumSelectableRows = -1;
                    PopulateSimPicker(ref parameters, out listObjs, out headers, Terrain.GoHereWith.GetValidFollowers(parameters.Actor), false);
                }
            }
        }
    }
}
