/*
 * Caffeine buzz buff: adding it clears the sleepiness and listed crash and buzz buffs, and its
 * timeout replaces it with BuzzCrashed, tagged as caffeine withdrawal.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBuzzed : Buff
	{
		public BuffBuzzed(BuffData info) : base(info)
		{
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			bm.RemoveElement(BuffNames.Sleepy);
			bm.RemoveElement(BuffNames.Tired);
			bm.RemoveElement(BuffNames.Exhausted);
			bm.RemoveElement(BuffNames.BuzzCrashed);
			bm.RemoveElement(BuffNames.OrganicKonaLiftBuzz);
			bm.RemoveElement(BuffNames.OrganicOldJoeBuzz);
			bm.RemoveElement(BuffNames.OrganicCatCreationBuzz);
			bm.RemoveElement(BuffNames.OrganicSlappucinoBuzz);
			bm.RemoveElement(BuffNames.OrganicMidnightMudBuzz);
		}

		public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
		{
			// The reason argument is ignored, so every timeout of the buzz leads to a crash.
			bm.AddElement(BuffNames.BuzzCrashed, Origin.FromCaffeineWithdrawal);
		}
	}
}
