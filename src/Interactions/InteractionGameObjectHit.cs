/*
 * Keeps the clicked point of an interaction so that a caller can read or override where the actor
 * goes. Init copies the hit from the parameters and takes its point as the destination unless
 * Destination was already assigned. GetInteractionParameters writes the stored hit back into the
 * parameters it returns, so a rebuilt parameter set carries the same hit.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interactions
{
    public abstract class InteractionGameObjectHit<TActor, TTarget> : Interaction<TActor, TTarget>
        where TActor : class, IActor
        where TTarget : class, IGameObject
    {
        public GameObjectHit Hit;
        private Vector3 mDestination;
        private bool mDestinationSet;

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
            // A destination assigned before Init, through Destination or SetTargetPosition, wins
            // over the hit point.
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

        public override InteractionInstanceParameters GetInteractionParameters()
        {
            InteractionInstanceParameters parameters = base.GetInteractionParameters();
            // SetHit changes a struct, so it is called on the local copy that is then returned,
            // not on a temporary.
            parameters.SetHit(ref Hit);
            return parameters;
        }
    }
}
