/*
 * Sends an NPC sim home to garden when the gardening meta object is chosen. Test accepts only NPCs
 * whose home lot holds at least one Plant. Run routes the sim home if needed and then hands it to
 * the lot's garden-arrival handling.
 */
using Sims3.UI;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Gardening;

namespace Sims3.Gameplay.Autonomy
{
    public class GoToGarden : Interaction<Sim, GardeningMetaObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        /// <summary>
        /// Static counts shared by all instances and raised only by Run.
        /// </summary>
        static int sNumSuccesses = 0;
        static int sNumFailures = 0;


        protected override bool Run()
        {
            Lot lot = this.Actor.LotHome;

            // A sim already on its home lot skips routing. A null home lot or a failed route
            // counts as a failure.
            if (lot != null && (this.Actor.LotCurrent == lot || this.Actor.RouteToLot(lot.LotId)))
            {
                sNumSuccesses++;
                lot.MakeSimDoSomethingAfterArrivingAtVenue(MetaAutonomyVenueType.Garden, this.Actor);
                return true;
            }
            else
            {
                sNumFailures++;
                return false;
            }
        }

        private sealed class Definition : MetaInteractionScoredByVenue<Sim, GardeningMetaObject, GoToGarden>
        {
            protected override bool Test(Sim a, GardeningMetaObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a.LotHome != null && a.IsNPC)
                {
                    bool hasPlants = a.LotHome.CountObjects<Plant>() != 0;
                    return hasPlants;
                }
                return false;
            }

            }
    }
}
