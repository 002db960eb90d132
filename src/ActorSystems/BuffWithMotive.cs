/*
 * Base for buffs that bring a motive with them. A subclass names the commodity through Motive;
 * OnAddition creates it on the actor's Motives and OnRemoval removes it, each then calling the
 * base hook. A null actor or null Motives skips only the motive step.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public abstract class BuffWithMotive : Buff
    {
        /// <summary>
        /// Read on both addition and removal, so it should return the same commodity each time.
        /// </summary>
        protected abstract Autonomy.CommodityKind Motive
        {
            get;
        }
        public BuffWithMotive(Buff.BuffData info) : base(info)
        {
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            if (null != actor)
            {
                Autonomy.Motives motives = actor.Motives;
                if (null != motives)
                {
                    motives.CreateMotive(Motive);
                }
            }
            base.OnAddition(bm, bi, travelReaddition);
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            Sim actor = bm.Actor;
            if (null != actor)
            {
                Autonomy.Motives motives = actor.Motives;
                if (null != motives)
                {
                    motives.RemoveMotive(Motive);
                }
            }
            base.OnRemoval(bm, bi);
        }
    }
}
