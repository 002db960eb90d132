/*
 * Inherits every nausea behaviour unchanged under a separate buff type, including the immunity
 * check, addition reaction and timeout fallback.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffVRNausea - Buff
    public class BuffVRNausea : BuffNauseous
    {
        public BuffVRNausea(BuffData info)
            : base(info)
        {
        }
    }
    #endregion
}
