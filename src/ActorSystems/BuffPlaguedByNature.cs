/*
 * Defines the Plagued By Nature buff. When it is added, the base handling runs first, and then
 * Sims with the Hates Outdoors trait are shown a trait tip.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffPlaguedByNature : Sims3.Gameplay.ActorSystems.Buff
    {


        public BuffPlaguedByNature(Buff.BuffData info) : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);
            // The tip is tracked under the HatesOutdoors counter, with
            // TraitTipsManager.kHatesOutdoorsCountOfPlaguedByNatureBuffsAdded passed as its count
            // setting; Sims without the trait see nothing extra.
            if (bm.Actor.HasTrait(TraitNames.HatesOutdoors))
            {
                TraitTipsManager.ShowTraitTip(13271263770231522192uL, bm.Actor, TraitTipsManager.TraitTipCounterIndex.HatesOutdoors, TraitTipsManager.kHatesOutdoorsCountOfPlaguedByNatureBuffsAdded);
            }
        }
    }
}
