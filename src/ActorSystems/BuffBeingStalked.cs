/*
 * Adding this buff clears the Secretly Admired buff from the same Sim. It can never be added to a
 * Sim with the AntiTV trait.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffBeingStalked : Buff
    {
        public BuffBeingStalked(Buff.BuffData info)
            : base(info)
        {
        }
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.SecretlyAdmired);
            base.OnAddition(bm, bi, travelReaddition);
        }

        /// <summary>
        /// The base ShouldAdd is never consulted, so for any Sim without AntiTV the mood axis and
        /// value play no part.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            Sim actor = bm.Actor;
            if (actor.TraitManager.HasElement(TraitNames.AntiTV))
            {
                return false;
            }
            return true;
        }
    }
}
