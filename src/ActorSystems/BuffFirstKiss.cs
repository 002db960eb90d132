/*
 * Adds the First Kiss buff only to Sims who haven't had their first kiss. Over Emotional Sims also
 * cry with joy when it is added, but not when the buff is added again after travel.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFirstKiss : Buff
    {
        public BuffFirstKiss(BuffData info)
            : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!base.ShouldAdd(bm, axisEffected, moodValue))
            {
                return false;
            }
            return !bm.Actor.SimDescription.HadFirstKiss;
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // The travel check keeps the reaction from replaying each time the buff is restored
            // after travel.
            if (bm.Actor.TraitManager.HasElement(TraitNames.OverEmotional) && !travelReaddition)
            {
                bm.Actor.PlayReaction(ReactionTypes.JoyousCrying, ReactionSpeed.AfterInteraction);
            }
        }
    }
}
