/*
 * Acts as the middle stage of the chain that starts with FeelingOutOfSorts. It is added when that
 * buff times out, and when this buff times out it adds Delusional, which swaps the Sim's traits.
 * The instance class adds no state, so cloning copies only the base values, and Dispose does
 * nothing.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Services;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.SimIFace;

using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;
using UIManager = Sims3.UI.UIManager;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using buffNS = Sims3.Gameplay.ActorSystems.BuffNames;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffImpendingEpisode : Buff
    {
        /// <summary>
        /// Holds no extra fields. All the behaviour of this stage lives in OnTimeout below.
        /// </summary>
        public class BuffInstanceImpendingEpisode : BuffInstance
        {
            public BuffInstanceImpendingEpisode()
            {
            }
            public BuffInstanceImpendingEpisode(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceImpendingEpisode(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            // Public Methods
            public override void Dispose(BuffManager bm)
            {
            }
        }

        public BuffImpendingEpisode(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceImpendingEpisode(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// Adds Delusional, tagged FromUnstableTrait, on timeout. FeelingOutOfSorts.ShouldAdd
        /// checks for that buff, so the chain cannot restart while it is present.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            bm.Actor.BuffManager.AddElement(BuffNames.Delusional, Origin.FromUnstableTrait);
        }
    }
}
