/*
 * Adding the likes-work buff clears an Overworked buff. BuffOverworked.ShouldAdd in turn refuses
 * Overworked while LikesWork is held.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffLikesWork : Buff
    {
        #region Constructor

        public BuffLikesWork(Buff.BuffData info)
            : base(info)
        { }
        #endregion

        #region Methods

        /// <summary>
        /// Only removes Overworked; base.OnAddition is not called.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.RemoveElement(BuffNames.Overworked);
        }
        #endregion
    }
}
