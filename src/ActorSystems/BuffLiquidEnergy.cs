/*
 * Implements a stacking energy boost that ends in a crash. Each application, first or repeat, adds
 * kEnergyBoost to the Energy motive, and each repeat also bumps mStack on the existing instance.
 * ShouldAdd refuses new applications while LiquidCrash is active or once mStack has reached
 * kMaxStacks. On timeout, kEnergyNegate times the stack count is taken from Energy and LiquidCrash
 * is added, which then blocks further applications.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffLiquidEnergy : Buff
	{
      #region Tunables
		/// <summary>
		/// Compared with mStack in ShouldAdd. With the default of 3, the instance can reach a stack
		/// of 3, after which further applications are refused.
		/// </summary>
		[Tunable]
		[TunableComment("Maximum Number of times this buff can stack.")]
		private static int kMaxStacks = 3;
		[Tunable]
		[TunableComment("Amount of Bonus energy per stack when drinking energy drink")]
		private static float kEnergyBoost = 30.0f;
		/// <summary>
		/// Example: three stacks at expiry remove 3 × 20 = 60 energy, while the applications added
		/// 3 × 30 = 90.
		/// </summary>
		[Tunable]
		[TunableComment("Amount of Negative energy when 1 stack expires (this will be multiplied by how many stacks the sim has")]
		private static float kEnergyNegate = 20.0f;
      #endregion

      #region Override Methods
      public BuffLiquidEnergy(BuffData info)
         : base(info)
      {
      }

      public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
      {
         // An active crash blocks every new application, including the first.
         if (bm.HasElement(BuffNames.LiquidCrash))
         {
            return false;
         }

         BuffLiquidEnergy.BuffInstanceLiquidEnergy bie = bm.GetElement(BuffNames.LiquidEnergy) as BuffLiquidEnergy.BuffInstanceLiquidEnergy;
         // No existing instance means this is a first application. Otherwise, with the default
         // cap, stacks 1 and 2 pass and a stack of 3 is refused.
         if (bie == null || bie.mStack < kMaxStacks)
         {
            return true;
         }
         else
         {
            return false;
         }
      }

      public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
      {
         float bonus = bm.Actor.Motives.GetValue(CommodityKind.Energy);
         // Reads and then writes the motive, so the boost adds to the current level instead of
         // replacing it.
         bm.Actor.Motives.SetValue(CommodityKind.Energy, bonus + kEnergyBoost);


         base.OnAddition(bm, bi, travelReaddition);
      }

      public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
      {
         float bonus = bm.Actor.Motives.GetValue(CommodityKind.Energy);
         bm.Actor.Motives.SetValue(CommodityKind.Energy, bonus + kEnergyBoost);
         // The existing instance carries the count that OnTimeout later reads.
         BuffLiquidEnergy.BuffInstanceLiquidEnergy liquidEnergy = existingBuff as BuffLiquidEnergy.BuffInstanceLiquidEnergy;
         if (liquidEnergy != null)
         {
            liquidEnergy.mStack++;
         }
         return base.OnReAddition(bm, existingBuff, newBuff, guid, origin, timeoutPaused);
      }

      public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
      {
         float energy = bm.Actor.Motives.GetValue(CommodityKind.Energy);
         BuffLiquidEnergy.BuffInstanceLiquidEnergy liquidEnergy = bi as BuffLiquidEnergy.BuffInstanceLiquidEnergy;
         if (liquidEnergy != null)
         {
            // With no matching instance, no energy is taken back, but the crash is still added.
            bm.Actor.Motives.SetValue(CommodityKind.Energy, energy - (kEnergyNegate * liquidEnergy.mStack));
         }
         bm.AddElement(BuffNames.LiquidCrash, Origin.FromEnergyDrink);
         base.OnTimeout(bm, bi, reason);
      }

      public override BuffInstance CreateBuffInstance()
      {
         return new BuffLiquidEnergy.BuffInstanceLiquidEnergy(this, BuffGuid, EffectValue, TimeoutSimMinutes);
      }
      #endregion
      #region Buff Instance
      public class BuffInstanceLiquidEnergy : BuffInstance
      {
         /// <summary>
         /// Starts at 1 for the first application and is raised only by OnReAddition.
         /// </summary>
         public int mStack = 1;

         public BuffInstanceLiquidEnergy()
            : base()
         {

         }

         public BuffInstanceLiquidEnergy(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
            : base(buff, buffGuid, effectValue, timeoutCount)
         {

         }

         public override BuffInstance Clone()
         {
            // Clone copies mStack, so a cloned instance keeps its stack count.
            BuffInstanceLiquidEnergy clone = new BuffInstanceLiquidEnergy(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            clone.mStack = mStack;
            return clone;
         }
      }
      #endregion
	}
}
