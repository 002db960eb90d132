using System.Collections.Generic;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Services;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Situations;


namespace Sims3.Gameplay.Core
{
    public class GoToLot : Interaction<IActor, Lot>, IPreventSocialization, ITakeSimToWorkLocation
    {
        public Dictionary<Route.RouteOption, bool> RouteOptions;
 
        public float MaxDistanceToRoute = float.MaxValue;

        bool mbTakingSimToWorkLocation = false;

        #region IPreventSocialization Members

        public List<Sim> Followers;

        public bool SocializationAllowed(Sim simA, Sim simB)
        {
            if (simB.Service != null)
            {
                return false;
            }

            return true;
        }

        public string GreyedOutTooltipText(Sim simA, Sim simB)
        {
            string identifier = "Gameplay/Socializing/SocialInteractionA:CannotSocializeWhileGoingToLot";

            return Localization.LocalizeString(simB.IsFemale, identifier, new object[] { simB.SimDescription });
        }

        #endregion

        public void SetTakingSimToWork()
        {
            this.mbTakingSimToWorkLocation = true;
        }

        public bool IsTakingSimToWork()
        {
            return this.mbTakingSimToWorkLocation;
        }


        protected override bool Run()
        {
            bool routingShouldProceed = CarpoolManager.WaitForCarpool(this.Actor);
            if (routingShouldProceed == false)
                return false;

            bool success = false;

            Door routeDoor = null;
            if (Target.IsResidentialLot)
            {                
                                               
                success = Target.RouteToFrontDoorOrMailbox(Actor as Sim, 
                        Sim.MinDistanceFromDoorWhenVisiting,
                        Sim.MaxDistanceFromDoorWhenVisiting, 
                        ref routeDoor, true, true, RouteOptions, MaxDistanceToRoute, Followers);
            }

            if (!success)
            {
                Sim visitingSim = Actor as Sim;
                if (visitingSim != null)
                {
                    Sim.SwitchToFormalOutfitIfCocktail(visitingSim, Target);
                }

                // normal routing
                Route route = Actor.CreateRoute();

                if (RouteOptions != null)
                {
                    foreach (KeyValuePair<Route.RouteOption, bool> option in RouteOptions)
                    {
                        route.SetOption(option.Key, option.Value);
                    }
                }

                Target.PlanToLotEx(route);

                if (visitingSim == null)
                {
                    success = Actor.DoRoute(route);
                }
                else
                {
                    success = visitingSim.DoRouteWithFollowers(route, Followers);
                }
            }

            /***************************************************************/
            // Remove "go home" interactions when a Sim arrives home.
            /***************************************************************/
            if (this.Actor.LotCurrent == Target)
            {
                Sim.RemoveGoHomeInteractions(this.Actor as Sim, false);
            }

            return success;
        }

        public static readonly InteractionDefinition Singleton = new Definition();

        protected class Definition : MetaInteractionDefinition<Sim, Lot, GoToLot>
#if DEBUG
            , IDebuggingInteraction
#endif
        {
            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if ((isAutonomous && a.IsSelectable) && (Autonomy.AutonomyRestrictions.GetLevel(a.IsHuman) < AutonomyLevel.AllSkills))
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
