/*
 * Wraps the inherited timed stage with a buff whose thumbnail serves as the stage icon. Timing and
 * progress come entirely from the base class, either from zero or from a given portion already
 * done.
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
    public class BuffTimedStage : TimedStage
    {
        private BuffNames mBuff;
        public BuffNames Buff
        {
            get { return mBuff; }
        }

        public BuffTimedStage()
        {
        }

        public BuffTimedStage(string name, float timeToCompletion, bool showCompletionTime, bool selectable, bool visibleProgress, BuffNames buff)
            :
                base(name, timeToCompletion, showCompletionTime, selectable, visibleProgress)
        {
            mBuff = buff;
        }

        public BuffTimedStage(string name, float timeToCompletion, float percentageAlreadyDone, bool showCompletionTime,
                              bool selectable, bool visibleProgress, BuffNames buff)
            :
                base(name, timeToCompletion, percentageAlreadyDone, showCompletionTime, selectable, visibleProgress)
        {
            mBuff = buff;
        }

        override public ResourceKey GetIconKey()
        {
            // Looks the buff up in the buff dictionary by its numeric value and returns that
            // entry's thumbnail key. The parameterless constructor leaves the buff at its default
            // enum value.
            return BuffManager.BuffDictionary[(ulong)mBuff].ThumbKey;
        }
    }
}
