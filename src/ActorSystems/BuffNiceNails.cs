/*
 * For a werewolf with the lycanthropy trait, raises this instance's effect value by a trait tuning
 * bonus before the base addition runs.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffNiceNails : Buff
    {
        public BuffNiceNails(BuffData info)
            : base(info)
        { }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            if (bm.Actor.OccultManager.HasOccultType(OccultTypes.Werewolf) && 
                bm.Actor.TraitManager.HasElement(TraitNames.LycanthropyWerewolf))
            {
                // Both the occult type and the trait are required, and the raised value is written
                // into this instance only; an effect of 10 with a bonus of 5 becomes 15.
                bi.mEffectValue = bi.EffectValue + Sims3.Gameplay.TuningValues.TraitTuning.LycanthropyWerewolfBonusForNiceNails;
            }

            base.OnAddition(bm, bi, travelReaddition);
        }
    }
}
