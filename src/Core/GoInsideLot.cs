using System;
using System.Collections.Generic;


namespace Sims3.Gameplay.Core
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.Vehicles;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.SimIFace.Enums;
    using Sims3.Gameplay.Actors;

    public class GoInsideLot : Interaction<IActor, Lot>, IGoInsideLot
    {
        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004u, 0u), (ThumbnailSize)1);
        }

        protected override bool Run()
        {
            bool routingShouldProceed = CarpoolManager.WaitForCarpool(this.Actor);
            if (routingShouldProceed == false)
                return false;

            if (Delay > 0)
            {
                float seconds = RandomUtil.GetFloat(GoHereWithSituation.kSecondsToPauseBeforeRoutingMin,
                    GoHereWithSituation.kSecondsToPauseBeforeRoutingMax) * Delay;

                Simulator.Sleep((uint)SimClock.ConvertToTicks(seconds, TimeUnit.Seconds));
            }

            Door routeDoor = null;
            bool success = Target.RouteToFrontDoorOrMailbox(Actor as Sim, Sim.MinDistanceFromDoorWhenGoingInside,
                Sim.MaxDistanceFromDoorWhenGoingInside, 
                ref routeDoor, false, false);
            return success;
        }

        public int Delay;
        public static readonly InteractionDefinition Singleton = new Definition();
        protected class Definition : MetaInteractionDefinition<Sim, Lot, GoInsideLot>
#if DEBUG
, IDebuggingInteraction
#endif
        {
            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (isAutonomous && (a.IsSelectable 
                    && (AutonomyRestrictions.GetLevel(a.IsHuman) < AutonomyLevel.AllSkills)))
                {
                    return false;
                }
                return true;
            }
        }
        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_ringbell");
    }
}


namespace Sims3.Gameplay.Core
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.Vehicles;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.SimIFace.Enums;

    public class GoInsideLotAndSocialize : Interaction<Sim, Sim>, IGoInsideLot
    {
        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004u, 0u), (ThumbnailSize)1);
        }

        protected override bool Run()
        {
            Door routeDoor = null;
            if (Delay > 0)
            {
                float seconds = RandomUtil.GetFloat(GoHereWithSituation.kSecondsToPauseBeforeRoutingMin,
                    GoHereWithSituation.kSecondsToPauseBeforeRoutingMax) * Delay;

                Simulator.Sleep((uint)SimClock.ConvertToTicks(seconds, TimeUnit.Seconds));
            }
            bool success = Target.LotCurrent.RouteToFrontDoorOrMailbox(Actor as Sim, Sim.MinDistanceFromDoorWhenGoingInside,
                Sim.MaxDistanceFromDoorWhenGoingInside, ref routeDoor,  false, false);

            if (success)
            {
                // create interaction and push on the queue
                InteractionInstance instance = Sim.SocializeWith.Singleton.CreateInstance(this.Target,
                    this.Actor, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior)
                    , true, true);
                this.Actor.InteractionQueue.PushAsContinuation(instance, false);
            }
            return success;
        }

        public int Delay;
        public static readonly InteractionDefinition Singleton = new Definition();
        protected class Definition : InteractionDefinition<Sim, Sim, GoInsideLotAndSocialize>
#if DEBUG
, IDebuggingInteraction
#endif
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return target.IsAtHome;
            }
        }
        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_ringbell");
    }
}


namespace Sims3.Gameplay.Core
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Controllers;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.FoodObjects;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Situations;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.SimIFace.Enums;

    public class GoInsideAtStart : Interaction<Sim, Lot>, IGoInsideLot
    {
        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004u, 0u), (ThumbnailSize)1);
        }

        protected override bool Run()
        {
            Door routeDoor = null;
            Route route = null;

            bool success = Actor.LotCurrent.RouteToFrontDoor(Actor as Sim, Sim.MinDistanceFromDoorWhenGoingInside,
                Sim.MaxDistanceFromDoorWhenGoingInside, ref routeDoor, false, ref route, true);
            return success;
        }

        public static readonly InteractionDefinition Singleton = new Definition();
        protected class Definition : InteractionDefinition<Sim, Lot, GoInsideAtStart>
#if DEBUG
, IDebuggingInteraction
#endif
        {
            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
            {
                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Core/Lot/GoInsideLot:InteractionName", new object[0]);
            }
        }
        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_ringbell");
    }
}

namespace Sims3.Gameplay.Core
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Controllers;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.FoodObjects;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Situations;
    using Sims3.SimIFace;
    using Sims3.SimIFace.Enums;
    using Sims3.Gameplay.Seasons;
    public class TakeFoodToLot : Interaction<Sim, Lot>
    {
        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004u, 0u), (ThumbnailSize)1);
        }

        protected override bool Run()
        {
            // Route to front door
            Door routeDoor = null;

            TakeFoodToLot.Definition def = InteractionDefinition as TakeFoodToLot.Definition;
            if (def == null)
            {
                return false;
            }

            IFoodContainer foodContainer = def.FoodToBring;
            if (foodContainer == null)
            {
                // pick food first in case a casual visitor
                List<Recipe> recipes = Recipe.GetListOfKnownGroupMeals(Actor, 0);
                foodContainer = Recipe.CreateRandomFood(Actor, recipes, true);
            }

            if (foodContainer == null)
            {
                return false;
            }


            bool success = Target.RouteToFrontDoorOrMailbox(Actor as Sim, Sim.MinDistanceFromDoorWhenVisiting,
                Sim.MaxDistanceFromDoorWhenGoingInside, ref routeDoor, false);

            if (!CarrySystem.PickUpWithoutRouting(Actor, foodContainer as ICarryable))
            {
                success = false;
            }

            /***************************************************************/
            // Remove "go home" interactions when a Sim arrives home.
            /***************************************************************/
            if (this.Actor.LotCurrent == this.Target)
            {
                Sim.RemoveGoHomeInteractions(Actor, false);
            }

            if (success)
            {
                Party party = Party.GetPartyIAmGuestAt(Actor);
                if (party != null && party.Lot == Actor.LotCurrent)
                {
                    // greet sooner (also mark as greet so we don't try again later)
                    Actor.GreetSimOnLot(Actor.LotCurrent);
                    VisitSituation.SetVisitToGreeted(Actor);

                    // try preferred surface
                    ISurface preferredSurface = def.PreferredSurface;
                    if (preferredSurface != null &&
                        success &&
                        CarrySystem.PutDownOnSurface(Actor, preferredSurface, SurfaceType.Normal,
                        false, false, false))
                    {
                        return success;
                    }

                    List<ISurface> allSurfacesToCheck =
                        new List<ISurface>(Actor.LotCurrent.GetObjects<ISurface>());

                    // if we're "winter" remove any outdoor surfaces (better chance of setting down the gift).
                    if (SeasonsManager.Enabled)
                    {
                        Weather currentWeather = SeasonsManager.CurrentWeather;
                        if (currentWeather == Weather.Blizzard || currentWeather == Weather.Frost || currentWeather == Weather.Snow) 
                        {
                            List<ISurface> listOutsideItems = null;

                            foreach (ISurface surface in allSurfacesToCheck)
                            {
                                if (surface.IsOutside)
                                {
                                    Lazy.Add(ref listOutsideItems, surface);
                                }
                            }

                            if (listOutsideItems != null)
                            {
                                foreach (ISurface outsideSurface in listOutsideItems)
                                {
                                    allSurfacesToCheck.Remove(outsideSurface);
                                }
                            }
                        }
                    }

                    if (CarrySystem.PutDownOnNearestSurface(Actor, allSurfacesToCheck, SurfaceType.Normal,
                        false, false, true))
                    {
                        return success;
                    }
                    else
                    {
                        // put down where we are...
                        CarrySystem.PutDown(Actor, SurfaceType.Normal, true);
                        return success;
                    }
                }
            }

            DestroyObject(foodContainer);

            return false;
        }


        private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_party");
        public static readonly InteractionDefinition Singleton = new Definition();
        
        public class Definition : MetaInteractionDefinition<Sim, Lot, TakeFoodToLot>
#if DEBUG
            , IDebuggingInteraction
#endif
        {
            public IFoodContainer FoodToBring;
            public ISurface PreferredSurface;

            public Definition()
            {
            }

            public Definition(IFoodContainer foodToBring, ISurface preferredSurface)
            {
                FoodToBring = foodToBring;
                PreferredSurface = preferredSurface;
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (isAutonomous && (a.IsSelectable
                    && (AutonomyRestrictions.GetLevel(a.IsHuman) < AutonomyLevel.AllSkills)))
                {
                    return false;
                }

                Lot targetLot = target;

                if (a.Autonomy.ShouldRunLocalAutonomy && (targetLot == a.LotCurrent))
                {
                    return false;
                }
                return true;
            }
        }

    }
}
