/*
 * Four seasonal holiday buffs built on BuffWithMotive, where the Motive property picks the holiday
 * commodity that the base creates on addition and removes on removal. Each OnRemoval override
 * first cancels that holiday's dreams through the Sim's DreamsAndPromisesManager and then calls
 * the base, so the dreams go before the motive does. A null actor or manager skips only the cancel
 * step.
 */
using Sims3.Gameplay.DreamsAndPromises;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Summer variant: the SummerHoliday motive, with summer holiday dreams cancelled on removal.
	/// </summary>
	public class BuffSummerFun : BuffWithMotive
	{
		protected override Autonomy.CommodityKind Motive
		{
			get
			{
				return Autonomy.CommodityKind.SummerHoliday;
			}
		}
		public BuffSummerFun(Buff.BuffData info) : base(info)
		{
		}
		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			if (null != bm.Actor)
			{
				DreamsAndPromisesManager dreamsAndPromisesManager = bm.Actor.DreamsAndPromisesManager;
				if (null != dreamsAndPromisesManager)
				{
					dreamsAndPromisesManager.CancelSummerHolidayDreams();
				}
			}
			base.OnRemoval(bm, bi);
		}
	}
    /// <summary>
    /// Winter variant: the WinterHoliday motive, with winter holiday dreams cancelled on removal.
    /// </summary>
    public class BuffHolidayCheer : BuffWithMotive
    {
        protected override Autonomy.CommodityKind Motive
        {
            get
            {
                return Autonomy.CommodityKind.WinterHoliday;
            }
        }
        public BuffHolidayCheer(Buff.BuffData info) : base(info)
        {
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            if (null != bm.Actor)
            {
                DreamsAndPromisesManager dreamsAndPromisesManager = bm.Actor.DreamsAndPromisesManager;
                if (null != dreamsAndPromisesManager)
                {
                    dreamsAndPromisesManager.CancelWinterHolidayDreams();
                }
            }
            base.OnRemoval(bm, bi);
        }
    }
    /// <summary>
    /// Fall variant: the FallHoliday motive, with fall holiday dreams cancelled on removal.
    /// </summary>
    public class BuffSpookyTime : BuffWithMotive
    {
        protected override Autonomy.CommodityKind Motive
        {
            get
            {
                return Autonomy.CommodityKind.FallHoliday;
            }
        }
        public BuffSpookyTime(Buff.BuffData info) : base(info)
        {
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            if (null != bm.Actor)
            {
                DreamsAndPromisesManager dreamsAndPromisesManager = bm.Actor.DreamsAndPromisesManager;
                if (null != dreamsAndPromisesManager)
                {
                    dreamsAndPromisesManager.CancelFallHolidayDreams();
                }
            }
            base.OnRemoval(bm, bi);
        }
    }
    /// <summary>
    /// Spring variant: the SpringHoliday motive, with spring holiday dreams cancelled on removal.
    /// </summary>
    public class BuffSpringFling : BuffWithMotive
    {
        protected override Autonomy.CommodityKind Motive
        {
            get
            {
                return Autonomy.CommodityKind.SpringHoliday;
            }
        }
        public BuffSpringFling(Buff.BuffData info) : base(info)
        {
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            if (null != bm.Actor)
            {
                DreamsAndPromisesManager dreamsAndPromisesManager = bm.Actor.DreamsAndPromisesManager;
                if (null != dreamsAndPromisesManager)
                {
                    dreamsAndPromisesManager.CancelSpringHolidayDreams();
                }
            }
            base.OnRemoval(bm, bi);
        }
    }
}
