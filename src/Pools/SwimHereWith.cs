/*
 * Defines a "swim here with" terrain interaction, in which a Sim leads others to swim at a clicked
 * point. The nested definition names the interaction after the Sim's current grouping situation
 * and keeps animals, babies, toddlers and carried Sims out of the follower list. Its availability
 * test only passes for a routable pool, pool-deck or liquid-pond hit that also clears the resort
 * checks. The interaction then adjusts the route options on top of those set by the base
 * go-here-with behaviour.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using System;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Pools
{
    public sealed class SwimHereWith : Terrain.GoHereWith, IPondInteraction, ITransitionForcesGetOutIntoWater
    {
        public static readonly InteractionDefinition SwimWithSingleton = new Definition();
        protected override void SetSpecialRouteOptions(Route r)
        {
            // The base options are applied first, so the settings below replace any value the base
            // gave these same options.
            base.SetSpecialRouteOptions(r);
            r.SetOption2(Route.RouteOption2.IfWaterIsBlocked, false);
            r.SetOption(Route.RouteOption.TryAtAnyOrientation, true);
            r.SetOption(Route.RouteOption.CanClimbFences, true);
            r.SetOption(Route.RouteOption.IsWalking, true);
            r.SetOption(Route.RouteOption.DoNotAvoidSims, false);
            r.SetOption(Route.RouteOption.UsePreferredHeight, true);
        }

        /// <summary>
        /// True only for pond hits, so the same interaction can tell pond water apart from pool or
        /// deck targets.
        /// </summary>
        public bool TerrainIsWaterPond
        {
            get
            {
                return (Hit.mType == GameObjectHitType.Pond);
            }
        }
        private class Definition : BaseInteractionDefinition<SwimHereWith>
        {
            protected override string GetInteractionName(Sim actor, Core.Terrain target, InteractionObjectPair iop)
            {
                bool isWithDateSim = false;
                bool hasValidPackAndGroup = false;
                string key = String.Empty;

                // The pack flag is read here, separately from the group check below, because it is
                // only used to pick between the pack and group labels.
                actor.IsInGroupOrPackSituation(out hasValidPackAndGroup);

                // Date takes priority over pack, and pack over plain group. For example, a Sim in
                // a group that is not a date but has a valid pack gets "SwimHereWithPack". A Sim
                // outside any grouping situation gets the generic label followed by an ellipsis.
                if (actor.IsInGroupOrDateSituation(out isWithDateSim))
                {
                    if (isWithDateSim)
                    {
                        key = "SwimHereWithDate";
                    }
                    else if (hasValidPackAndGroup)
                    {
                        key = "SwimHereWithPack";
                    }
                    else
                    {
                        key = "SwimHereWithGroup";
                    }
                    return GroupingSituation.LocalizeString(actor.IsFemale, key);
                }
                else
                {
                    return Localization.LocalizeString("Gameplay/Pools:SwimHereWith") + Localization.Ellipsis;
                }
            }

            protected override CASAGSAvailabilityFlags GetCASAGSAvailabilityFlagsForDisallowedValidFollowers()
            {
                // Passing every animal flag as disallowed keeps all animals out of the follower
                // list.
                return CASAGSAvailabilityFlags.AllAnimalsMask;
            }

            protected override bool AllowBabiesAndToddlers()
            {
                return false;
            }

            protected override bool DisallowCarryPosture()
            {
                return true;
            }

            /// <summary>
            /// The checks run in order: routable point, then followers, then hit type, then resort
            /// rules, and the first one that fails decides the result.
            /// </summary>
            protected override InteractionTestResult GoWithTest(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                Route route = parameters.Actor.CreateRoute();
                Vector3 terrainPoint = parameters.Hit.mPoint;
                if (route.IsPointRoutable(terrainPoint))
                {
                    Sim actor = parameters.Actor as Sim;
                    // A Sim already in a grouping situation skips the follower count. Any other
                    // Sim needs at least one valid follower that meets the animal, baby and carry
                    // limits set above.
                    if ((!actor.IsInGroupingSituation()) && (Terrain.GoHereWith.GetValidFollowers(parameters.Actor, GetCASAGSAvailabilityFlagsForDisallowedValidFollowers(), AllowBabiesAndToddlers(), DisallowCarryPosture(), true).Count == 0))
                    {
                        return InteractionTestResult.GenericFail;
                    }
                    // Only swimming pool, pool deck or liquid pond hits pass.
                    if ((parameters.Hit.mType != GameObjectHitType.SwimmingPoolWaterDeck) && (parameters.Hit.mType != GameObjectHitType.SwimmingPool) && !((parameters.Hit.mType == GameObjectHitType.Pond) && PondManager.ArePondsLiquid()))
                    {
                        return InteractionTestResult.GenericFail;
                    }

                    // The resort rules are checked against the lot under the clicked point. A
                    // failure returns a dedicated result, and the tooltip callback is passed
                    // through so it can explain the greyed-out option.
                    if (!InteractionDefinitionUtilities.ResortTests(this, parameters.Actor as Sim, LotManager.GetLotAtPoint(terrainPoint), ref greyedOutTooltipCallback))
                    {
                        return InteractionTestResult.Special_SimNotCheckedInResort;
                    }
                    return InteractionTestResult.Pass;
                }
                return InteractionTestResult.GenericFail;
            }
        }
    }
}
