/*
 * Defines a mood buff tied to socializing with occult Sims. Two tunables set the mood added per
 * occult type and its ceiling, and read-only properties expose them. Each instance keeps a history
 * list of buff names; a new instance starts at the per-occult bonus with the buff name it was
 * built with already in that list.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffWowAnOccult : Buff
    {
        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  This is the positive mood value that is added to this buff for each different occult type that is socialized with.")]
        private static int kMoodBonusPerOccult = 5;

        [Tunable]
        [TunableComment("Range:  0 - 100  Description:  The maximum mood bonus that can be reached by this buff.")]
        private static int kMaxMoodBonus = 40;

        public static int MoodBonusPerOccult
        {
            get { return kMoodBonusPerOccult; }
        }
        public static int MaxMoodBonus
        {
            get { return kMaxMoodBonus; }
        }

        public BuffWowAnOccult(BuffData info)
            : base(info)
        {
        }
        public override BuffInstance CreateBuffInstance()
        {
            // Passes kMoodBonusPerOccult as the effect value in place of the buff data's own
            // value, so a new instance starts at one occult's worth of mood (5 at the default).
            return new BuffInstanceWowAnOccult(this, base.BuffGuid, kMoodBonusPerOccult, base.TimeoutSimMinutes);
        }

        public class BuffInstanceWowAnOccult : BuffInstance
        {
            private List<BuffNames> mOccultBuffHistory;

            public List<BuffNames> OccultBuffHistory
            {
                get { return mOccultBuffHistory; }
            }

            /// <summary>
            /// Leaves the history null, which is why Clone checks for null before copying it.
            /// </summary>
            public BuffInstanceWowAnOccult()
            {
            }
            public BuffInstanceWowAnOccult(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
                // Seeds the history with the buff name passed in, so a new instance never starts
                // with an empty list.
                mOccultBuffHistory = new List<BuffNames>();
                mOccultBuffHistory.Add(buffGuid);
            }
            /// <summary>
            /// Builds a new instance through the main constructor, then gives the clone a copy of
            /// the current history list.
            /// </summary>
            public override BuffInstance Clone()
            {
                BuffInstanceWowAnOccult clone = new BuffInstanceWowAnOccult(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
                // If the source history is null, the clone keeps the single-entry list its
                // constructor built.
                if (mOccultBuffHistory != null)
                {
                    clone.mOccultBuffHistory = new List<BuffNames>(mOccultBuffHistory);
                }
                return clone;
            }
        }
    }
}
