/*
 * A player-directed interaction for getting onto an empty residential lot that has tomb rooms and
 * is targeted by one of the actor's opportunities. Run routes the sim to the lot and checks
 * whether it actually arrived. On arrival it greets the sim, starts a SneakOntoLotSituation, sends
 * the visit-lot event, removes go-home interactions and routes the sim to the front door.
 * Definition.Test holds all of the availability rules, and HasOpportunityThatTargetsLot scans the
 * actor's opportunities and their events for one aimed at this lot.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System.Collections.Generic;

using Lot = Sims3.Gameplay.Core.Lot;
using Sims3.Gameplay.Opportunities;

namespace Sims3.Gameplay.Core
{
    public class SneakIntoHouse : Interaction<Sim, Lot>
    {
        private const string sLocalizationKey = "Gameplay/Core/SneakIntoHouse";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Core/SneakIntoHouse:" + name, parameters);
        }

        protected override bool Run()
        {
            bool result = false;
            bool flag = false;
            BeginCommodityUpdates();
            Route route = Actor.CreateRoute();
            // If route planning fails, both result and flag stay false and the interaction reports
            // failure.
            if (Target.PlanToLotEx(route).Succeeded())
            {
                result = Actor.DoRoute(route);
                Lot lotCurrent = Actor.LotCurrent;
                // Arrival is decided by the sim's actual lot, not by DoRoute's return value.
                flag = (lotCurrent == Target);
            }
            if (flag)
            {
                SimArrivedAtLot();
                Sim.RemoveGoHomeInteractions(Actor, false);
                Door door = null;
                Route route2 = null;
                // This overwrites the DoRoute result, so after arrival the outcome depends only on
                // reaching the front door. If DoRoute returns true but the sim is not on the
                // target lot, Run still returns true, without greeting the sim.
                result = Target.RouteToFrontDoor(Actor, 1f, 3f, ref door, false, ref route2, true);
            }
            // Closes the commodity updates started at the top, using whichever result was last
            // set.
            EndCommodityUpdates(result);
            return result;
        }

        protected void SimArrivedAtLot()
        {
            // After this greeting, IsGreetedOnLot makes Test refuse the interaction on this lot.
            Actor.GreetSimOnLot(Target);
            SneakOntoLotSituation.Create(Actor, Target, SneakOntoLotSituation.SneakType.IsEmptyLot);
            EventTracker.SendEvent(EventTypeId.kVisitLot, Actor, Target);
        }

        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_ringbell");

        public static readonly InteractionDefinition Singleton = new Definition();

        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004, 0), ThumbnailSize.Medium);
        }

        public class Definition : InteractionDefinition<Sim, Lot, SneakIntoHouse>
        {
            public bool bRingDoorbell = true;

            protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
            {
                return LocalizeString("SneakIntoHouse");
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous,
                ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Never offered autonomously.
                if (isAutonomous)
                {
                    return false;
                }

                if (target.IsCommunityLot)
                {
                    return false;
                }

                if (a.IsGreetedOnLot(target))
                {
                    return false;
                }

                // True when the lot has no tomb room manager or no tomb rooms, and either case
                // blocks the interaction.
                bool flag = null == target.TombRoomManager || !target.TombRoomManager.HasAnyTombRooms();
                if (flag)
                {
                    return false;
                }

                if (!HasOpportunityThatTargetsLot(a, target))
                {
                    return false;
                }

                // Offered only when no household lives on the lot.
                if (null == target.Household)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Returns true when an opportunity's map tag points at the lot, or when one of its
            /// events is entering a tomb room that resolves to the lot. That can be a specific tomb
            /// room whose guid maps to the lot, or a tomb room on a lot whose address localization
            /// key is stored in mData.
            /// </summary>
            private bool HasOpportunityThatTargetsLot(Sim actor, Lot lot)
            {
                if (actor.OpportunityManager == null)
                {
                    return false;
                }
                foreach (var opp in actor.OpportunityManager.List)
                {
                    if (opp.MapTagTarget == lot)
                    {
                        return true;
                    }
                    foreach(Opportunity.OpportunitySharedData.EventInfo eventInfo in opp.EventList)
                    {
                        if(eventInfo.mEventId == EventTypeId.kSimEnterSpecificTombRoom)
                        {
                            var lotOfGuid = LotManager.GetLot(eventInfo.mGuid);
                            if(lotOfGuid != lot)
                            {
                                // A mismatch does not end the search; the remaining events and
                                // opportunities are still checked.
                                continue;
                            }
                            return true;
                        }
                        else if(eventInfo.mEventId == EventTypeId.kSimEnterTombRoomOnSpecificLot)
                        {
                            var lotOfAddress = LotManager.FindLotWithAddressLocalizationKey(eventInfo.mData);
                            if(lotOfAddress == lot)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }
    }
}
