/*
 * Counts distinct sims targeted by one alchemy recipe and calls the default opportunity delegate
 * once the count of distinct sims reaches the requested number.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Opportunities;
using Sims3.UI;

namespace Sims3.Gameplay.EventSystem
{
    public class UsedAlchemyObjectListener : DelegateListener
    {
        private int mCount;
        private string mRecipeKey;
        private List<ulong> mAffectedSimIds;

        private UsedAlchemyObjectListener()
        { }

        public UsedAlchemyObjectListener(Sim s, string recipe, ulong count)
            : base(EventTypeId.kUseAlchemyObject, 
            new ProcessEventDelegate(Opportunity.DefaultDelegate), s)
        {
            mRecipeKey = recipe;
            // A count of 0 or 1 fires on the first new sim.
            mCount = (int)count;
            mAffectedSimIds = new List<ulong>();
        }

        public override ListenerAction ProcessEvent(Event e)
        {
            AlchemyObjectEvent alchemyEvent = e as AlchemyObjectEvent;
            if (alchemyEvent.AlchemyRecipeKey.Equals(mRecipeKey))
            {
                Sim simTarget = e.TargetObject as Sim;
                // Only sim targets count, and a sim already recorded is ignored. With count 2: sim
                // A makes 1 and keeps the listener, A again is skipped, and sim B makes 2 and
                // calls the delegate.
                if ((simTarget != null) && (!mAffectedSimIds.Contains(simTarget.SimDescription.SimDescriptionId)))
                {
                    // The id is recorded before the threshold check, so a sim that reaches the
                    // count is also counted.
                    mAffectedSimIds.Add(simTarget.SimDescription.SimDescriptionId);
                    if (mAffectedSimIds.Count >= mCount)
                    {
                        return mProcessEvent(e);
                    }
                }
            }
            return ListenerAction.Keep;
        }
    }
}
