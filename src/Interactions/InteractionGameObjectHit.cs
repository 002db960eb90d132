using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interactions
{
    public abstract class InteractionGameObjectHit<TActor, TTarget> : Interaction<TActor, TTarget>
        where TActor : class, IActor
        where TTarget : class, IGameObject
    {
        private GameObjectHit mHit;
        private Vector3 mDestination;
        private bool mDestinationSet;

        public GameObjectHit Hit
        {
            get { return mHit; }
        }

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
            mHit = parameters.Hit;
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
            parameters.SetHit(ref mHit);
            return parameters;
        }
    }
}
