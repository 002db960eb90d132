/*
 * The base addition logic runs only when EP9 is installed, and removal passes straight to the base
 * class.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHappilyEverAfter : Buff
    {
        public BuffHappilyEverAfter(Buff.BuffData info)
            : base(info)
        {
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Without EP9 the base OnAddition never runs, so none of its addition work happens for
            // this buff.
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                base.OnAddition(bm, bi, travelReaddition);
            }
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            base.OnRemoval(bm, bi);
        }
    }
}
