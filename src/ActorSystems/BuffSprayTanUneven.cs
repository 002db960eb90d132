/*
 * Uneven spray tan mark with its own tunable tuning that returns the BadSprayTanUneven1
 * discoloration, leaving all behavior to BuffBaseTan.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffSprayTanUneven : BuffBaseTan
	{
		[Tunable]
		private static BuffBaseTan.Tuning kBuffTanTuning = new BuffBaseTan.Tuning();
		public override BuffBaseTan.Tuning BuffTanTuning
		{
			get
			{
				return BuffSprayTanUneven.kBuffTanTuning;
			}
		}
		public BuffSprayTanUneven(Buff.BuffData info) : base(info)
		{
		}
		public override eSkinDiscolorations GetSkinDiscolorationType()
		{
			return eSkinDiscolorations.BadSprayTanUneven1;
		}
	}
}
