/*
 * When the backache buff is added, it schedules a non-distress idle animation on the Sim and hands
 * the new buff instance to the Sim's idle manager.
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
    public class BuffBackache : Buff
    {
        #region Constructor

        public BuffBackache(Buff.BuffData info)
            : base(info)
        { }
        #endregion

        #region Methods

        /// <summary>
        /// Does not call base.OnAddition. The only effect of adding this buff is the idle scheduled
        /// below.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.IdleManager.ScheduleIdle(IdleAnimationPriority.NonDistress, bi);
        }
        #endregion
    }       
}
