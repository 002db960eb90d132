/*
 * Gives a Sim the Neat trait while this buff lasts and undoes the change when it is removed.
 * OnAddition works out whether Neat is already present, fits in a free slot, or needs another
 * trait swapped out, and stores what it took on the instance. OnRemoval reads that value to remove
 * Neat and put the old trait back.
 */
using System;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffTraumatizedByTrash : Buff
    {
        public class BuffInstanceTraumatizedByTrash : BuffInstance
        {
            /// <summary>
            /// Trait taken away to make room for Neat; stays Unknown when a free slot was used, and
            /// is Neat when the Sim already had the Neat trait of its own.
            /// </summary>
            private TraitNames mTraitRemoved;

            public TraitNames TraitRemoved
            {
                get { return mTraitRemoved; }
                set { mTraitRemoved = value; }
            }

            #region BuffInstance Overrides

            private BuffInstanceTraumatizedByTrash()
            {
            }

            public BuffInstanceTraumatizedByTrash(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// The clone does not carry over TraitRemoved.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceTraumatizedByTrash(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            #endregion
        }

        #region Buff Overrides

        public BuffTraumatizedByTrash(Buff.BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceTraumatizedByTrash(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// Toddlers and younger never get this buff.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.SimDescription.ToddlerOrBelow)
                return false;
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceTraumatizedByTrash tbi = bi as BuffInstanceTraumatizedByTrash;
            TraitManager tm = bm.Actor.TraitManager;

            // A Sim that already has Neat keeps it; nothing is added or removed.
            if (tm.HasElement(TraitNames.Neat))
            {
                // On a travel readdition, the recorded value is left unchanged.
                if (!travelReaddition)
                    tbi.TraitRemoved = TraitNames.Neat;
                return;
            }
            if (!(tm.TraitsMaxed()))
            {
                tm.AddElement(TraitNames.Neat);
                return;
            }
            // All trait slots are full, so a random trait is removed and recorded. For example, if
            // trait X is removed, OnRemoval later removes Neat and adds X back.
            tbi.TraitRemoved = tm.GetRandomElement().Guid;
            tm.RemoveElement(tbi.TraitRemoved);
            if (tm.CanAddTrait(13271263770231522464ul))
            {
                tm.AddElement(TraitNames.Neat);
                return;
            }
            // When the numeric trait check fails, the removed trait is put back and Neat is not
            // added; OnRemoval then finds no Neat and returns at its first check.
            tm.AddElement(tbi.TraitRemoved);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceTraumatizedByTrash tbi = bi as BuffInstanceTraumatizedByTrash;
            TraitManager tm = bm.Actor.TraitManager;
            // Nothing is undone if Neat is already gone or was the Sim's own trait.
            if (!(tm.HasElement(TraitNames.Neat)) || tbi.TraitRemoved == TraitNames.Neat)
                return;
            tm.RemoveElement(TraitNames.Neat);
            // When no swapped trait was recorded, removing Neat is all that is needed.
            if (tbi.TraitRemoved == TraitNames.Unknown)
                return;
            tm.AddElement(tbi.TraitRemoved);
        }
        #endregion
    }
}
