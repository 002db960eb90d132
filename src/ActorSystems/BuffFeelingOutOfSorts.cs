/*
 * Acts as the first stage of a buff chain. It is added only when the Sim has none of
 * FeelingOutOfSorts, ImpendingEpisode or Delusional. When it times out, it adds ImpendingEpisode,
 * whose own timeout in turn adds Delusional. Because the check covers all three stages, a Sim can
 * be in only one pass through the chain at a time. The instance class holds no state of its own
 * and only creates a copy when cloned.
 */
using System;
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
using buffNSG = Sims3.Gameplay.ActorSystems.BuffNames;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFeelingOutOfSorts : Buff
    {
        /// <summary>
        /// The instance carries no fields beyond the base ones, so Clone only has to copy the base
        /// values.
        /// </summary>
        public class BuffInstanceFeelingOutOfSorts : BuffInstance
        {
            public BuffInstanceFeelingOutOfSorts()
            {
            }
            public BuffInstanceFeelingOutOfSorts(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceFeelingOutOfSorts(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
        }

        public BuffFeelingOutOfSorts(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceFeelingOutOfSorts(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// The mood arguments are ignored and base.ShouldAdd is not called. The result depends only
        /// on the Sim existing and not already being in any stage of the chain, including this one.
        /// A null Actor returns false.
        /// </summary>
        public override Boolean ShouldAdd(BuffManager bm, MoodAxis axisEffected, Int32 moodValue)
        {
            if (bm.Actor != null && !bm.Actor.BuffManager.HasElement(BuffNames.FeelingOutOfSorts) && !bm.Actor.BuffManager.HasElement(BuffNames.ImpendingEpisode)
                && !bm.Actor.BuffManager.HasElement(BuffNames.Delusional))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// On timeout the chain moves on to ImpendingEpisode, tagged with the FromUnstableTrait
        /// origin.
        /// </summary>
        public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
        {
            bm.Actor.BuffManager.AddElement(BuffNames.ImpendingEpisode, Origin.FromUnstableTrait);
        }
    }
}
