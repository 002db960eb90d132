/*
 * Ground-click interaction for a Sim on the terrain that remembers the clicked hit and a
 * destination. Init takes the hit from the parameters and its point as the destination unless one
 * was set earlier. GetInteractionParameters hands the stored hit back, and GetTargetLot reports
 * the lot containing the destination, so a later SetTargetPosition changes which lot is reported.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interactions
{
    public abstract class TerrainInteraction : Interaction<Sim, Terrain>
    {
        private Vector3 mDestination;
        private bool mDestinationSet;
        public GameObjectHit Hit;

        public Vector3 Destination
        {
            get { return mDestination; }
            set
            {
                mDestination = value;
                mDestinationSet = true;
            }
        }

        public override void Init(ref InteractionInstanceParameters parameters)
        {
            Hit = parameters.Hit;
            // An earlier Destination or SetTargetPosition call is kept instead of the clicked
            // point.
            if (!mDestinationSet)
            {
                mDestination = parameters.Hit.mPoint;
            }
            base.Init(ref parameters);
        }

        public void SetTargetPosition(Vector3 position)
        {
            Destination = position;
        }

        // The re-test before the interaction runs sees the ground that was clicked, as at the pie menu.
        public override InteractionInstanceParameters GetInteractionParameters()
        {
            InteractionInstanceParameters parameters = base.GetInteractionParameters();
            parameters.SetHit(ref Hit);
            return parameters;
        }

        public override Lot GetTargetLot()
        {
            return LotManager.GetLotAtPoint(mDestination);
        }
    }
}
