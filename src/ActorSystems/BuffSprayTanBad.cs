/*
 * Bad spray tan mark that supplies its own tunable tuning and returns the BadSprayTan
 * discoloration, leaving addition, removal and reactions to BuffBaseTan.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffSprayTanBad : BuffBaseTan
	{
		[Tunable]
		private static BuffBaseTan.Tuning kBuffTanTuning = new BuffBaseTan.Tuning();
		public override BuffBaseTan.Tuning BuffTanTuning
		{
			get
			{
				return BuffSprayTanBad.kBuffTanTuning;
			}
		}
		public BuffSprayTanBad(Buff.BuffData info) : base(info)
		{
		}
		public override eSkinDiscolorations GetSkinDiscolorationType()
		{
			return eSkinDiscolorations.BadSprayTan;
		}
	}
}
