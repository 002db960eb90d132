/*
 * Pairs a reference-key string with a thought-balloon axis; the constructor stores both values as
 * given into public fields.
 */
using Sims3.Gameplay.ThoughtBalloons;

namespace Sims3.Gameplay.ThoughtBalloons
{
    public class ThoughtBalloonReferenceKey
    {
        public string ReferenceKey;

        public ThoughtBalloonAxis Axis;

        public ThoughtBalloonReferenceKey(string referenceKey, ThoughtBalloonAxis axis)
        {
            Axis = axis;
            ReferenceKey = referenceKey;
        }
    }
}
