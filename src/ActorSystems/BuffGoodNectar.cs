/*
 * Lets good nectar cancel bad nectar and foul food, and adds a one-time bonus when it overlaps a
 * meal buff. On addition, kFoodNectarBonus goes both to the Meal or DivineMeal instance and to
 * this buff's own instance. A HasStacked flag on each instance makes sure each value is raised
 * only once.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffGoodNectar : Buff
	{
		[Tunable, TunableComment("Amount that nectar and food gets bumped when you have both buffs")]
		public static int kFoodNectarBonus = 5;
		public BuffGoodNectar(Buff.BuffData info) : base(info)
		{
		}
		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			bm.RemoveElement(BuffNames.BadNectar);
			bm.RemoveElement(BuffNames.FoulFood);
			// Either lookup is null when that buff is absent or has another instance type, and
			// then that buff gets no bonus.
			BuffMeal.BuffInstanceMeal buffInstanceMeal = bm.GetElement(BuffNames.Meal) as BuffMeal.BuffInstanceMeal;
			BuffGoodNectar.BuffInstanceGoodNectar buffInstanceGoodNectar = bi as BuffGoodNectar.BuffInstanceGoodNectar;
			if (buffInstanceMeal != null)
			{
				if (!buffInstanceMeal.HasStacked)
				{
					buffInstanceMeal.HasStacked = true;
					buffInstanceMeal.mEffectValue += BuffGoodNectar.kFoodNectarBonus;
				}
				// With Meal at 10 and nectar at 5, both gain 5 here, giving 15 and 10. A
				// DivineMeal present at the same time then raises only itself, since nectar's flag
				// is already set.
				if (buffInstanceGoodNectar != null && !buffInstanceGoodNectar.HasStacked)
				{
					buffInstanceGoodNectar.HasStacked = true;
					bi.mEffectValue += BuffGoodNectar.kFoodNectarBonus;
				}
			}
			BuffDivineMeal.BuffInstanceDivineMeal buffInstanceDivineMeal = bm.GetElement(BuffNames.DivineMeal) as BuffDivineMeal.BuffInstanceDivineMeal;
			if (buffInstanceDivineMeal != null)
			{
				if (!buffInstanceDivineMeal.HasStacked)
				{
					buffInstanceDivineMeal.HasStacked = true;
					buffInstanceDivineMeal.mEffectValue += BuffGoodNectar.kFoodNectarBonus;
				}
				if (buffInstanceGoodNectar != null && !buffInstanceGoodNectar.HasStacked)
				{
					buffInstanceGoodNectar.HasStacked = true;
					bi.mEffectValue += BuffGoodNectar.kFoodNectarBonus;
				}
			}
			base.OnAddition(bm, bi, travelReaddition);
		}
		public override BuffInstance CreateBuffInstance()
		{
			return new BuffGoodNectar.BuffInstanceGoodNectar(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
		}
		public class BuffInstanceGoodNectar : BuffInstance
		{
			/// <summary>
			/// Set once the food bonus has been added to this instance; Clone does not carry it
			/// over.
			/// </summary>
			public bool HasStacked = false;
			public BuffInstanceGoodNectar()
			{
			}
			public BuffInstanceGoodNectar(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override BuffInstance Clone()
			{
				return new BuffGoodNectar.BuffInstanceGoodNectar(this.mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount);
			}
			public override void Dispose(BuffManager bm)
			{
				base.Dispose(bm);
			}
		}
	}
}
