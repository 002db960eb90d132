/*
 * Event that carries a pregnancy and its babies along with the usual actor and target. The base
 * event gets the pregnant sim as actor and the other parent as target object, and both extra
 * values are stored as given and exposed through read-only getters.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.ActorSystems
{
    public class PregnancyEvent : Event
    {
        List<Sim> mBabies;
        Pregnancy mPregnancy;

        /// <summary>
        /// Leaves both fields null; being protected, only derived types can call it.
        /// </summary>
        protected PregnancyEvent() { }

        public PregnancyEvent(EventTypeId id, Sim s, Sim otherParent, Pregnancy p, List<Sim> babies)
            : base(id, (IActor)s, (IGameObject)otherParent )
        {
            mPregnancy = p;
            mBabies = babies;
        }

        public List<Sim> Babies
        {
            get { return mBabies; } 
        }
        public Pregnancy Pregnancy
        {
            get { return mPregnancy; }
        }
    }
}
