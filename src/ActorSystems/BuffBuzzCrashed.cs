/*
 * Adding this buff makes the Sim play a head-pain reaction, timed to start after its current
 * interaction finishes.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;


namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBuzzCrashed : Buff
	{
		public BuffBuzzCrashed(BuffData info) : base(info)
		{
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			bm.Actor.PlayReaction(ReactionTypes.HeadPain, ReactionSpeed.AfterInteraction);
		}
	}
}
