/*
 * Marks a Sim as worn out from exercise and ties that state to drowning while swimming. The buff
 * is refused while Fatigued or AdrenalineRush is already present. On addition it flags a sore
 * buff, plays a reaction and raises a workout event, and it adds Drowning if the Sim is swimming.
 * If the buff times out while the Sim is still in a pool, the Sim dies by drowning.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Pools;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffFatigued : Buff
	{
		public BuffFatigued(Buff.BuffData info) : base(info)
		{
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// The Fatigued check prevents stacking, and an active AdrenalineRush blocks fatigue
			// entirely.
			return base.ShouldAdd(bm, axisEffected, moodValue) && !bm.HasElement(BuffNames.Fatigued) && !bm.HasElement(BuffNames.AdrenalineRush);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			bm.Actor.AddSoreBuff = true;
			bm.Actor.PlayReaction(ReactionTypes.WipeBrow, ReactionSpeed.AfterInteraction);
			EventTracker.SendEvent(EventTypeId.kWorkoutFatigued, bm.Actor);
			// Only the swimming posture matters here; on land the buff has no drowning side
			// effect.
			SwimmingInPool swimmingInPool = bm.Actor.Posture as SwimmingInPool;
			if (swimmingInPool != null)
			{
				bm.AddElement(BuffNames.Drowning, Origin.FromSwimming);
			}
		}

		public override void OnTimeout(BuffManager bm, BuffInstance bi, Buff.OnTimeoutReasons reason)
		{
			// The posture is checked again at timeout, so a Sim who has left the pool by then
			// survives.
			SwimmingInPool swimmingInPool = bm.Actor.Posture as SwimmingInPool;
			if (swimmingInPool != null)
			{
				bm.Actor.Kill(SimDescription.DeathType.Drown);
			}
		}
	}
}
