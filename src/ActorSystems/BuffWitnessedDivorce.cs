using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ThoughtBalloons;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffWitnessedDivorce : Buff
    {
        #region Construction
        public BuffWitnessedDivorce(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        #region Update
        /// <summary>
        /// The crying reaction depends on age. It is queued to play after the current interaction,
        /// then the buff is added as normal.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // If this is a teen or below Sim, do a normal cry, otherwise,
            // use the more dramatic motive cry.
            if (bm.Actor.SimDescription.TeenOrBelow == true)
            {
                // Cry reaction, speed:  AfterInteraction
                bm.Actor.PlayReaction(ReactionTypes.Cry, "Buff Heart Broken", ThoughtBalloonAxis.kNeutral, ReactionSpeed.AfterInteraction);
            }
            else
            {
                // CryModerate reaction, speed:  AfterInteraction
                bm.Actor.PlayReaction(ReactionTypes.CryModerate, "Buff Heart Broken", ThoughtBalloonAxis.kNeutral, ReactionSpeed.AfterInteraction);
            }

            // Normal proces of adding a buff
            base.OnAddition(bm, bi, travelReaddition);
        }
        #endregion 
    }
}
