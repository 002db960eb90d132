/*
 * Defines a stage that never finishes on its own: its time to completion is the largest float and
 * its completion test always reports zero progress, with completion time and progress hidden.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Interactions
{
    /// <summary>
    /// Stage that stays active until another stage is selected.
    /// </summary>
    public class IndefiniteStage : SimpleStage
    {
        public IndefiniteStage(string name, bool selectable)
            : base(name, float.MaxValue, new CompletionTest(IndefiniteCompletionTest), false, selectable, false)
        {
        }

        public IndefiniteStage()
        {
        }

        /// <summary>
        /// Always zero, so the stage never completes by itself.
        /// </summary>
        static private float IndefiniteCompletionTest(InteractionInstance instance)
        {
            return 0.0f;
        }
    }
}
