/*
 * Limits time-paradox sickness to the active Sim when that Sim is older than a teen and is not a
 * ghost. When the buff times out, the Sim moves on to the BlinkingInAndOutOfExistence buff.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffTimeParadoxSickness : Buff
    {
        #region Buff Overides

        public BuffTimeParadoxSickness(Buff.BuffData info)
            : base(info)
        {
        }

        public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
        {
            bm.Actor.BuffManager.AddElement(BuffNames.BlinkingInAndOutOfExistence, Origin.FromTimePortal);
        }

        /// <summary>
        /// Each of these rejections happens before the base checks run.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.SimDescription.TeenOrBelow)
                return false;
            if (bm.Actor.IsGhostOrHasGhostBuff)
                return false;
            if (bm.Actor != Sim.ActiveActor)
                return false;

            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
        #endregion
    }
}
