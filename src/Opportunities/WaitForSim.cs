/*
 * Interaction in which one sim routes to a suitable spot and then waits for another, with both
 * steps supplied as delegates on its Definition. Run retries the routing delegate, then hands over
 * to the wait delegate, whose result becomes the interaction's result. The defaults give a
 * gendered localized name and wait up to kMaxSimMinutesToWait for an exit reason.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Opportunities
{
    public class WaitForSim : Interaction<Sim, Sim>
    {
        #region Member Data

        /// <summary>
        /// Read only by DefaultWaitBehavior; a definition with its own wait delegate does not use
        /// it.
        /// </summary>
        [Tunable]
        [TunableComment( "Max amount of time a NPC sim will wait for the player sim to come deliver an opportunity." )]
        public static float kMaxSimMinutesToWait = 180.0f;

        public delegate string LocalizationDelegate(Sim actor, Sim target);
        public delegate bool WaitForSimDelegate(Sim actor, Sim target);

        #endregion

        #region Behavior

        /// <summary>
        /// Makes up to 10 routing attempts with a sleep after each failure, and only using up all
        /// 10 fails the interaction. An exit reason ends the loop early with attempts left, and the
        /// wait delegate still runs in that case.
        /// </summary>
        protected override bool Run()
        {
            WaitForSim.WaitForSimDelegate pickWaitLocation = (InteractionDefinition as WaitForSim.Definition).RouteToGoodLocationForWait;
            WaitForSim.WaitForSimDelegate waitBehavior = (InteractionDefinition as WaitForSim.Definition).WaitBehavior;
            int numAttempts = 10;
            for (; numAttempts > 0 && Actor.HasNoExitReason(); --numAttempts)
            {
                if (pickWaitLocation(Actor, Target))
                {
                    break;
                }
                // Wait to try and find a route for a bit
                Simulator.Sleep(30);
            }
            // If we failed to find a route in 10 tries, then quit trying to find one for real
            if (numAttempts == 0)
            {
                return false;
            }
            return waitBehavior(Actor, Target);
        }

        #endregion

        #region Static Methods

        public static string DefaultGetInteractionName(Sim actor, Sim target)
        {
            return Localization.LocalizeGenderString(
                "Gameplay/Opportunities/OpportunityManager:WaitForSim", actor, target);
        }

        /// <summary>
        /// Returns whatever WaitForExitReason reports for the tuned wait, 180 sim minutes by
        /// default, with the default exit reason.
        /// </summary>
        public static bool DefaultWaitBehavior(Sim actor, Sim target)
        {
            return actor.WaitForExitReason(WaitForSim.kMaxSimMinutesToWait, ExitReason.Default);
        }

        #endregion

        #region Interaction Definition

        [DoesntRequireTuning]
        public sealed class Definition : InteractionDefinition<Sim, Sim, WaitForSim>
        {
            public LocalizationDelegate GetWaitInteractionName;
            public WaitForSimDelegate RouteToGoodLocationForWait;
            public WaitForSimDelegate WaitBehavior;            

            /// <summary>
            /// Private, so outside code must build a definition with a routing delegate.
            /// </summary>
            private Definition()
            {                
            }

            /// <summary>
            /// Fills in the default name and default wait behavior, so callers supply only the
            /// routing step.
            /// </summary>
            public Definition(WaitForSimDelegate routeToGoodLocationForWait)
                : this(new LocalizationDelegate(WaitForSim.DefaultGetInteractionName), routeToGoodLocationForWait, new WaitForSimDelegate(WaitForSim.DefaultWaitBehavior))
            {                
            }

            public Definition(LocalizationDelegate getWaitInteractionName, WaitForSimDelegate routeToGoodLocationForWait, WaitForSimDelegate waitBehavior)
            {
                if (getWaitInteractionName != null && routeToGoodLocationForWait != null)
                {                    
                }

                GetWaitInteractionName = getWaitInteractionName;
                RouteToGoodLocationForWait = routeToGoodLocationForWait;
                WaitBehavior = waitBehavior;
            }

            protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
            {
                return GetWaitInteractionName(a, target);
            }

            /// <summary>
            /// Always available; no condition is checked here.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        #endregion
    }
}
