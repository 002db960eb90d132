/*
 * Holds look-at tuning for one object type. The defaults are zero interestingness, an empty slot
 * name and a threshold of -1, which the tunable notes describe as leaving the object off a room's
 * look-at list and ignoring the threshold. Each static factory returns a fresh instance with just
 * one field changed.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    public class LookAtTuning
    {
        [TunableComment("Interestingness score (from 0 - 100) for looking at this type of object (this *must* be non-zero if you want the object to be added to the Room's LookAt list). (This can be overridden by the script's GetInterestingness function).")]
        public int LookAtInterestingness = 0;
        [TunableComment("ID of slot to look at (leave string empty for default LookAt slot)")]
        public string SlotNameHashToLookAt = "";
        [TunableComment("The default look-at threshold (-1 to ignore or a nonnegative number) for interactions on this object.  If set, a Sim will only look at other objects if that object's look-at score is above this limit.  45 (moving sims) and 145 (sims entering the room) are common values.")]
        public int DefaultInteractionLookAtThreshold = -1;

        /// <summary>
        /// Returns Threshold(45), so interestingness stays 0 and only the threshold differs from
        /// the defaults.
        /// </summary>
        public static LookAtTuning DefaultHighThreshold()
        {
            return Threshold(45);
        }

        public static LookAtTuning Threshold(int defaultInteractionLookAtThreshold)
        {
            return new LookAtTuning()
            {
                DefaultInteractionLookAtThreshold = defaultInteractionLookAtThreshold
            };
        }

        /// <summary>
        /// Only the interestingness changes; the threshold stays -1 and the slot name stays empty.
        /// </summary>
        public static LookAtTuning Interesting(int lookAtInterestingness)
        {
            return new LookAtTuning()
            {
                LookAtInterestingness = lookAtInterestingness
            };
        }
    }
}
