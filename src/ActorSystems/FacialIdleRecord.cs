/*
 * Describes one facial idle clip in adult and child variants and records which variants exist, so
 * a caller can ask for the clip that suits a sim's age. The constructor resolves both clip keys
 * and builds AgeMask from the clips it finds, and GetClipForAge reads that mask; Weight and Repeat
 * are only stored.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class FacialIdleRecord
    {
        private const CASAgeGenderFlags kAdultMask = CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder;
        
        private const CASAgeGenderFlags kChildMask = CASAgeGenderFlags.Child;

        public CASAgeGenderFlags AgeMask;
        public ResourceKey AdultClip;
        public ResourceKey ChildClip;
        public float Weight;
        public float Repeat;

        public FacialIdleRecord(string clip, float weight, float repeat)
        {
            // The same clip name is resolved twice with different fixed age arguments, giving the
            // instance ids used for the adult and child keys below.
            ulong adultId = Animation.GetClipInstanceIdForAges(clip, 2752733175u, 0u);
            ulong childId = Animation.GetClipInstanceIdForAges(clip, 4294400661u, 0u);

            AdultClip = new ResourceKey(adultId, 1797309683u, 0u);
            ChildClip = new ResourceKey(childId, 1797309683u, 0u);

            if (Animation.ClipExists(adultId))
            {
                AgeMask |= kAdultMask; // only set the ones we have
            }

            if (Animation.ClipExists(childId))
            {
                AgeMask |= kChildMask;
            }

            Weight = weight;
            Repeat = repeat;
        }

        public bool GetClipForAge(CASAgeGenderFlags age, out ResourceKey clip)
        {
            // Ages whose bits fall outside AgeMask get the invalid key; for example a record that
            // found only its child clip returns false for a Teen.
            if ((age & AgeMask) == 0)
            {
                clip = ResourceKey.kInvalidResourceKey;
                return false;
            }

            // Adult bits are tested first, so an age value carrying both adult and child bits gets
            // AdultClip.
            if ((age & kAdultMask) != 0)
            {
                clip = AdultClip;
                return true;
            }

            if ((age & kChildMask) != 0)
            {
                clip = ChildClip;
                return true;
            }

            clip = ResourceKey.kInvalidResourceKey;
            return false;
        }
    }
}
