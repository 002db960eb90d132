/*
 * Acts as a cleanser when added: it strips a fixed list of negative buffs from the Sim and lifts a
 * negative Fun motive back to zero. Removing the buff does nothing extra.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActorSystems.Children;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffOnABeach : Buff
    {
        public BuffOnABeach(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Remove potentially negative buffs/traits
            bm.RemoveElement(BuffNames.Stressed);
            // Each name is removed with its own call, in list order. To clear another buff on
            // arrival, add another line here.
            bm.RemoveElement(BuffNames.CaughtAfterCurfew);
            bm.RemoveElement(BuffNames.Defeat);
            bm.RemoveElement(BuffNames.Detention);
            bm.RemoveElement(BuffNames.Dizzy);
            bm.RemoveElement(BuffNames.FeelingAnxious);
            bm.RemoveElement(BuffNames.Fired);
            bm.RemoveElement(BuffNames.ForebodingFortune);
            bm.RemoveElement(BuffNames.FrightenedByVR);
            bm.RemoveElement(BuffNames.Horrified);
            bm.RemoveElement(BuffNames.LifesNotFair);
            bm.RemoveElement(BuffNames.Overworked);
            bm.RemoveElement(BuffNames.PlaguedByNature);
            bm.RemoveElement(BuffNames.Scared);
            bm.RemoveElement(BuffNames.ShortOut);
            bm.RemoveElement(BuffNames.StaticSignal);
            bm.RemoveElement(BuffNames.TiredFromMoving);
            bm.RemoveElement(BuffNames.TooManyPeople);
            bm.RemoveElement(BuffNames.WastedFood);
            bm.RemoveElement(BuffNames.WastingNaturalResources);
            bm.RemoveElement(BuffNames.WastingWater);
            bm.RemoveElement(BuffNames.ColdShower);
            bm.RemoveElement(BuffNames.Embarrassed);
            bm.RemoveElement(BuffNames.FeelingShy);
            bm.RemoveElement(BuffNames.KickedOut);

            // Changing Fun by the negation of a negative value lands it exactly on zero. For
            // example, Fun at -40 is raised by 40 to 0. A value of zero or above is left alone.
            float funNeed = bm.Actor.Motives.GetValue(CommodityKind.Fun);
            if (funNeed < 0)
            {
                bm.Actor.Motives.ChangeValue(CommodityKind.Fun, -funNeed);
            }
        }
    }
}
