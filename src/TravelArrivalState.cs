/*
 * Reuses the world-load flow with enter and exit id 10, but shows no loading screen.
 */
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay
{
    public class TravelArrivalState : ToInWorldState
    {
        public TravelArrivalState()
            : base(10, 10, "Travel Arrival")
        {
        }

        public override void StartLoadingScreen()
        {
        }
    }
}
