/*
 * Mistletoe kiss buff whose instance counts kisses. The first addition sets NumKisses to 1, and
 * each later re-addition bumps the existing instance's count instead of replacing it.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffMistletoeKiss : Buff
	{
		public class BuffInstanceMistletoeKiss : BuffInstance
		{
			public int NumKisses;

			public BuffInstanceMistletoeKiss()
			{
			}
			public BuffInstanceMistletoeKiss(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override BuffInstance Clone()
			{
				return new BuffMistletoeKiss.BuffInstanceMistletoeKiss(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}
		}

		public BuffMistletoeKiss(Buff.BuffData info) : base(info)
		{
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffMistletoeKiss.BuffInstanceMistletoeKiss(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}
		/// <summary>
		/// Skips the base hook. A fresh instance starts at zero, so this records the first kiss as
		/// 1.
		/// </summary>
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			(bi as BuffMistletoeKiss.BuffInstanceMistletoeKiss).NumKisses++;
		}
		/// <summary>
		/// Counts on the existing instance, reads nothing from newBuff and does not call the base
		/// hook, so only NumKisses changes here.
		/// </summary>
		public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
		{
			(existingBuff as BuffMistletoeKiss.BuffInstanceMistletoeKiss).NumKisses++;
			return true;
		}
	}
}
