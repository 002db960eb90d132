/*
 * Discolored spray tan mark with its own tunable tuning. At instance creation it picks one of
 * three discolored skin variants at random.
 */
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffSprayTanDiscolored : BuffBaseTan
	{
		[Tunable]
		private static BuffBaseTan.Tuning kBuffTanTuning = new BuffBaseTan.Tuning();
		public override BuffBaseTan.Tuning BuffTanTuning
		{
			get
			{
				return BuffSprayTanDiscolored.kBuffTanTuning;
			}
		}
		public BuffSprayTanDiscolored(Buff.BuffData info) : base(info)
		{
		}
		public override eSkinDiscolorations GetSkinDiscolorationType()
		{
			// Values 0, 1 and 2 map to the three variants; any other value falls back to the first
			// one.
			int choice = RandomUtil.GetInt(0, 2);
			if (choice == 0)
			{
				return eSkinDiscolorations.BadSprayTanDiscolored1;
			}
			if (choice == 1)
			{
				return eSkinDiscolorations.BadSprayTanDiscolored2;
			}
			if (choice == 2)
			{
				return eSkinDiscolorations.BadSprayTanDiscolored3;
			}
			return eSkinDiscolorations.BadSprayTanDiscolored1;
		}
	}
}
