/*
 * Opportunity interaction-complete listener that adds stake-out fields (required sim id, stake-out
 * result and occupation) without changing event handling; the constructor passes everything to the
 * base.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using static Sims3.Gameplay.ActiveCareer.ActiveCareers.PrivateEyeInteractions;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
    public class StakeoutInteractionCompleteListener : OpportunityInteractionCompleteListener
    {
        public ulong mRequiredSimID;
        public StakeoutResult mStakeoutResult;
        /// <summary>
        /// Public fields are set by callers after construction; occupation defaults to Any.
        /// </summary>
        public OccupationNames mOccupationName = OccupationNames.Any;   /* used by stake out opportunity interactions */

        protected StakeoutInteractionCompleteListener() 
        { }

        public StakeoutInteractionCompleteListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, List<IGameObject> targets, Type intDefType, 
            Void_Delegate_GameObject targetRemovedDelegate)
            : base(id, d, s, targets, intDefType, targetRemovedDelegate)
        {}
    }
}
