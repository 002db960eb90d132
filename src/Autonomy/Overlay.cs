/*
 * Stores, read-only after construction, the settings of one reaction overlay: the reaction type,
 * an optional tradeoff with its animation priority, and an optional object to look at with a
 * look-at priority. Each public constructor fills the fields through Init and sets defaults for
 * whatever it does not take.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Autonomy
{
    [Persistable]
    public class Overlay
    {
        private ReactionTypes mReactionName;
        private Tradeoff mTradeoff;
        private AnimationPriority mAnimPriority;

        public ReactionTypes ReactionName
        {
            get { return mReactionName; }
        }

        public AnimationPriority AnimPriority
        {
            get { return mAnimPriority; }
        }

        public Tradeoff Tradeoff
        {
            get { return mTradeoff; }
        }

        private GameObject mLookAtTarget;
        public GameObject LookAtTarget
        {
            get { return mLookAtTarget; }
        }

        private int mLookAtPriority;
        public int LookAtPriority
        {
            get { return mLookAtPriority; }
        }

        /// <summary>
        /// Leaves every field at its default value; only code inside the class can call it.
        /// </summary>
        private Overlay() {}

        /// <summary>
        /// Tradeoff and look-at target are null, animation priority is kAPNormal and look-at
        /// priority is 0.
        /// </summary>
        public Overlay(ReactionTypes reactionName)
        {
            Init(reactionName, 1, null, AnimationPriority.kAPNormal, null, 0);
        }

        /// <summary>
        /// Keeps animation priority at kAPNormal with no tradeoff, so only the look-at settings
        /// differ from the basic overlay.
        /// </summary>
        public Overlay(ReactionTypes reactionName, GameObject lookAtTarget, int priority)
        {
            Init(reactionName, 1, null, AnimationPriority.kAPNormal, lookAtTarget, priority);
        }

        /// <summary>
        /// Pairs a tradeoff with an animation priority and leaves no look-at target, with look-at
        /// priority 0.
        /// </summary>
        public Overlay(ReactionTypes reactionName, Tradeoff tradeoff, AnimationPriority animPriority)
        {
            Init(reactionName, 1, tradeoff, animPriority, null, 0);
        }

        /// <summary>
        /// Copies its arguments into the fields as given, so a null tradeoff or target is stored
        /// unchanged.
        /// </summary>
        private void Init(ReactionTypes reactionName, int frequency, Tradeoff tradeoff, AnimationPriority animPriority, GameObject lookAtTarget, int lookAtPriority)
        {
            mReactionName = reactionName;
            mTradeoff = tradeoff;
            mAnimPriority = animPriority;
            mLookAtTarget = lookAtTarget;
            mLookAtPriority = lookAtPriority;
        }
    }
}
