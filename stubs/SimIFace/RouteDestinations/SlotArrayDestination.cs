// Stand-in for the engine's SlotArrayDestination: a goal at one of several routing slots of an object; the slot offered is
// the nearest to the start, weighted.
namespace Sims3.SimIFace.RouteDestinations
{
    public class SlotArrayDestination : RouteDestination
    {
        public class SlotTarget
        {
            public Slot mSlot;
            public float mWeight = 1f;
        }

        public SlotTarget[] mSlotTargets;
        public uint mAgeGenderSpecies;
        public bool mbOffsetForPortalsByAGS = true;
        private uint mChosenSlot;

        public override uint SlotNameHash
        {
            get { return mChosenSlot; }
        }

        public override Vector3 GetGoalPoint(Vector3 start)
        {
            ObjectGuid owner = mTargetObject != null && mTargetObject.Proxy != null ? mTargetObject.Proxy.ObjectId : ObjectGuid.InvalidObjectGuid;
            Vector3 best = Vector3.Invalid;
            float bestScore = float.MaxValue;
            if (mSlotTargets == null || !owner.IsValid)
            {
                return best;
            }
            foreach (SlotTarget target in mSlotTargets)
            {
                Vector3 position = Slots.GetPositionOfSlot(owner, (uint)target.mSlot);
                float score = (position - start).Length() / (target.mWeight > 0f ? target.mWeight : 1f);
                if (score < bestScore)
                {
                    best = position;
                    bestScore = score;
                    mChosenSlot = (uint)target.mSlot;
                }
            }
            return best;
        }
    }
}
