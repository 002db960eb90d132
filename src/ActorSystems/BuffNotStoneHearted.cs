/*
 * Keeps the not-stone-hearted buff away from Sims with the StoneHearted trait and otherwise adds
 * nothing to the base buff.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using Sims3.Gameplay.Careers;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffNotStoneHearted : Buff
    {
        public BuffNotStoneHearted(BuffData info)
            : base(info)
        { }

        /// <summary>
        /// A StoneHearted Sim is always refused; for any other Sim the decision falls through to
        /// base.ShouldAdd with the same arguments, so normal mood-based rules still apply.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.HasTrait(TraitNames.StoneHearted))
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
    }
}
