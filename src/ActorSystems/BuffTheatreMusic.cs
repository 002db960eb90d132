/*
 * Plays an immediate groove reaction with a liked thought balloon when the theatre music buff is
 * added, then runs the normal addition.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ThoughtBalloons;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffTheatreMusic : Buff
    {
        #region Construction
        public BuffTheatreMusic(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        #region Update
        /// <summary>
        /// The reaction is requested before base.OnAddition. It also plays on a re-addition after
        /// travel, since travelReaddition is not checked.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Play groove reaction right away
            bm.Actor.PlayReaction(ReactionTypes.Groove, "TheatreMusic",
                ThoughtBalloonAxis.kLike, ReactionSpeed.Immediate);

            // Normal proces of adding a buff
            base.OnAddition(bm, bi, travelReaddition);
        }
        #endregion 
    }
}
