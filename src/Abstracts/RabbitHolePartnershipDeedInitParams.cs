/*
 * Creation parameters for a partnership deed: the rabbit hole it concerns, whether the holder is
 * full owner, and the world the rabbit hole is in.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    public class RabbitHolePartnershipDeedInitParams : Simulator.ObjectInitParameters
    {
        public RabbitHole rabbitHole = null;
        public bool fullOwner = false;
        public WorldName world;

        /// <summary>
        /// With this constructor, rabbitHole stays null, fullOwner false and world at its default
        /// value.
        /// </summary>
        protected RabbitHolePartnershipDeedInitParams() 
		{ 
		}
        public RabbitHolePartnershipDeedInitParams(RabbitHole target, bool ownerStatus, WorldName worldTargetIsIn)
		{
		    rabbitHole = target;
		    fullOwner = ownerStatus;
            world = worldTargetIsIn;
		}
    }
}
