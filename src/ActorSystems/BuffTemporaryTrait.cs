/*
 * A buff whose instance grants its owner extra traits for as long as it lasts and takes them away
 * again on removal. OnAddition records the buff manager's actor as owner, and AddTemporaryTrait
 * does nothing until that has happened. Only traits the instance itself managed to add are
 * tracked, and OnRemoval strips just those before the base removal runs. The instance can also
 * show a custom name and description in place of the buff's own.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffTemporaryTrait : Buff
    {
        public class BuffInstanceTemporaryTrait : BuffInstance
        {
            /// <summary>
            /// Holds only traits this instance added, never ones the owner already had, so removal
            /// cannot take away a trait the sim owned before.
            /// </summary>
            private List<TraitNames> mTemporaryTraits = new List<TraitNames>();
            private string mCustomName;
            private Sim mOwner;

            public BuffInstanceTemporaryTrait()
            {
            }

            public BuffInstanceTemporaryTrait(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            /// <summary>
            /// The clone copies the buff data only; its owner, trait list and custom name start
            /// empty.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceTemporaryTrait(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override string BuffName
            {
                // A null or empty custom name falls back to the buff's own name.
                get { return string.IsNullOrEmpty(mCustomName) ? base.BuffName : mCustomName; }
            }

            public void SetOwner(Sim owner)
            {
                mOwner = owner;
            }

            public void AddTemporaryTrait(TraitNames trait)
            {
                // Skips the trait when no owner is set, when it is already tracked, or when the
                // owner already has it.
                if (mOwner == null || mTemporaryTraits.Contains(trait) || mOwner.TraitManager.HasElement(trait))
                {
                    return;
                }
                // The trait is tracked only if AddElement reports success.
                if (mOwner.TraitManager.AddElement(trait))
                {
                    mTemporaryTraits.Add(trait);
                }
            }

            public void SetCustomBuffInstanceName(string name)
            {
                mCustomName = name;
            }

            public void SetCustomBuffInstanceDescription(string description)
            {
                mDescription = description;
            }

            public void RemoveTemporaryTraits()
            {
                if (mOwner != null)
                {
                    foreach (TraitNames trait in mTemporaryTraits)
                    {
                        mOwner.TraitManager.RemoveElement(trait);
                    }
                }
                // Cleared even without an owner, so a second call removes nothing.
                mTemporaryTraits.Clear();
            }
        }

        public BuffTemporaryTrait(Buff.BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceTemporaryTrait(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);
            BuffInstanceTemporaryTrait instance = bi as BuffInstanceTemporaryTrait;
            if (instance != null)
            {
                instance.SetOwner(bm.Actor);
            }
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceTemporaryTrait instance = bi as BuffInstanceTemporaryTrait;
            if (instance != null)
            {
                // Temporary traits are removed before the base removal runs.
                instance.RemoveTemporaryTraits();
            }
            base.OnRemoval(bm, bi);
        }
    }
}
