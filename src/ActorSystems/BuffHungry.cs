/*
 * Applies the first hunger stage. Adding it removes the other hunger stages and Stuffed, so only
 * one of these states is active at a time. Sims who are not pets start a HungryWarning cry, which
 * removal stops.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHungry : Buff
    {
        public BuffHungry(Buff.BuffData info) : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim self = bm.Actor;
            // VeryHungry and Starving remove Hungry in turn, so moving between stages swaps the
            // buff.
            self.BuffManager.RemoveElement(BuffNames.VeryHungry);
            self.BuffManager.RemoveElement(BuffNames.Starving);
            self.BuffManager.RemoveElement(BuffNames.Stuffed);
            if (!self.IsPet)
            {
                self.IdleManager.StartCrying(IdleManager.CryingReasons.HungryWarning);
            }
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            if (!bm.Actor.IsPet)
            {
                // The stop uses the same HungryWarning reason used on addition, so the two calls
                // pair up.
                bm.Actor.IdleManager.StopCrying(IdleManager.CryingReasons.HungryWarning);
            }
            base.OnRemoval(bm, bi);
        }
    }
}
