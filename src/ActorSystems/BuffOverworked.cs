/*
 * Refuses the overworked buff while the Sim holds LikesWork, once the base check passes.
 * BuffLikesWork removes Overworked when it is added, so the two buffs are kept apart from either
 * side.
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
    public class BuffOverworked : Buff
    {
        #region Constructor

        public BuffOverworked(Buff.BuffData info)
            : base(info)
        { }
        #endregion

        #region Methods

        /// <summary>
        /// The base check runs first, and a false from it decides regardless of LikesWork.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!base.ShouldAdd(bm, axisEffected, moodValue))
            {
                return false;
            }

            return !(bm.HasElement(BuffNames.LikesWork));
        }
        #endregion
    }
}
