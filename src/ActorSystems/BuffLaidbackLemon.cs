/*
 * A BuffTranquil variant that adds only a tunable fun-loss multiplier, exposed through a static
 * read-only property; the buff itself changes no behaviour.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffLaidbackLemon : BuffTranquil
	{
		[Tunable]
		[TunableComment("Range: Float < 1.0. This is a multiplier applied to fun for sims with the Carefree trait, only when the change to fun is negative.")]
		private static float kLaidbackLemonFunLossMultiplier = 0.25f;

		public static float LaidbackLemonFunLossMultiplier
		{
			get
			{
				return kLaidbackLemonFunLossMultiplier;
			}
		}

		public BuffLaidbackLemon(Buff.BuffData info)
			: base(info)
		{
		}
	}
}
