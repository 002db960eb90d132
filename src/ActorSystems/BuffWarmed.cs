/*
 * Keeps Warmed and CozyFire apart. Adding Warmed strips CozyFire, and removing Warmed restores
 * CozyFire from the list if BuffActiveCount still reports it above zero.
 */
namespace Sims3.Gameplay.ActorSystems
{
    public class BuffWarmed : Buff
    {
        public BuffWarmed(Buff.BuffData info) : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.CozyFire);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            if (bm.BuffActiveCount(BuffNames.CozyFire) > 0)
            {
                bm.AddElementFromList(BuffNames.CozyFire);
            }
        }
    }
}
