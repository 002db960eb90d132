/*
 * Adds a "View Inventory" immediate interaction that opens the HUD inventory panel for whatever
 * game object it targets.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay
{
    public class DEBUG_ViewInventory : ImmediateInteraction<Sim, IGameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        private sealed class Definition : InteractionDefinition<Sim, IGameObject, DEBUG_ViewInventory>
        {

            protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
            {
                return "View Inventory";
            }

            /// <summary>
            /// Always passes, so every Sim can use it on any game object that has this interaction,
            /// autonomously or not.
            /// </summary>
            protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback tooltipCallback)
            {
                return true;
            }
        }
        /// <summary>
        /// Being immediate, it does no routing or animation; it only opens the target's inventory
        /// and reports success.
        /// </summary>
        protected override bool Run()
        {
            HudModel.OpenObjectInventoryForOwner ( Target );

            return true;
        }
    }
}
