/*
 * Defines a buff that, when added, queues a surprise reaction to play after the current
 * interaction and then runs the usual base handling.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;


namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFrightenedByVR : Sims3.Gameplay.ActorSystems.Buff
    {
        public BuffFrightenedByVR(Buff.BuffData info) : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.PlayReaction(ReactionTypes.Surprise, ReactionSpeed.AfterInteraction);
            base.OnAddition(bm, bi, travelReaddition);
        }
    }
}
