/*
 * Adding a nice nap clears the Exhausted, Tired and Sleepy buffs; the buff has no removal
 * behaviour.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;

using Sims3.Gameplay.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHadANiceNap : Buff
    {
        public BuffHadANiceNap(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.Exhausted);
            bm.RemoveElement(BuffNames.Tired);
            bm.RemoveElement(BuffNames.Sleepy);
        }
    }
}
