/*
 * First stage of a breathing chain. It is unavailable to Sims with the LungsOfSteel trait, and on
 * expiry it hands off to BreathingShallowly with the scuba diving origin.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBreathingComfortably : Buff
	{
      public BuffBreathingComfortably(BuffData info)
         : base(info)
      {
      }
      #region Overrides
      public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
		{
			// Base timeout handling runs first, then the next stage is added.
			base.OnTimeout(bm, bi, reason);
			bm.AddElement(BuffNames.BreathingShallowly, Origin.FromScubaDiving);
		}

		public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
		{
			// Skips base.ShouldAdd entirely, so only the trait decides.
			return (!bm.Actor.TraitManager.HasElement(TraitNames.LungsOfSteel));
		}
      #endregion
   }
}
