/*
 * Plays a one-shot wear-off visual effect on the Sim when a buff that came from a chemistry potion
 * is removed. Adding the buff only defers to the base buff behaviour.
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
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffChemistryLabPotion : Buff
    {
        public BuffChemistryLabPotion(BuffData info)
            : base(info)
        {
        }

        public override void  OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // Instances added from any other origin end silently, and no effect is played.
            if (bi.BuffOrigin == Origin.FromChemistryPotion)
            {
                Sim actor = bm.Actor;

                // Children get a separate child-sized effect name. Every other age uses the
                // default one.
                string vfxName = (actor.SimDescription.Age != CASAgeGenderFlags.Child) ? "ep4PotionWearOff" : "ep4PotionWearOffChild";
                VisualEffect wearOffEffect = VisualEffect.Create(vfxName);
                wearOffEffect.ParentTo(actor, Sim.FXJoints.Spine0);
                // The effect is parented to the spine joint before it is submitted, so it plays
                // once at the Sim's torso with a soft transition.
                wearOffEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
            }
        }
    }
}
