/*
 * Raises skill gains and attaches a head visual effect while the hive-mind buff is active.
 * OnAddition adds kHiveMindSkillMultiplier to the gain modifier of every SkillNames value except
 * None and the values in kSkillsToNotBoost. OnRemoval subtracts the same amount over the same set,
 * so the two loops must stay identical. The effect is stored on the BuffInstanceHiveMind and torn
 * down by its Dispose, which OnRemoval calls.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using System;

namespace Sims3.Gameplay.ActorSystems
{
   public class BuffHiveMind : Buff
   {
      #region Tunables
      /// <summary>
      /// The same value is added on addition and subtracted on removal, so the two calls cancel
      /// out.
      /// </summary>
      [Tunable]
      [TunableComment("Range:  0 - 100  Description:  This is the multiplier that will be applied to all skill gains when the Hive Mind buff is applied")]
      private static float kHiveMindSkillMultiplier = 2f;

      /// <summary>
      /// Checked with Array.IndexOf. A skill listed here gets neither the addition nor the
      /// subtraction.
      /// </summary>
      [Tunable]
      [TunableComment("Description:  A list of SkillNames that will not be affected by the hive mind skill multiplier")]
      private static SkillNames[] kSkillsToNotBoost = new SkillNames[] { SkillNames.InfluenceNerd, SkillNames.InfluenceRebel, SkillNames.InfluenceSocialite };

      #endregion

      public BuffHiveMind(BuffData info)
         : base(info)
      {
      }

      #region Overridden Methods

      public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
      {
         // Enumerating every enum value means any skill not listed in kSkillsToNotBoost is
         // boosted.
         SkillNames[] skillNames = (SkillNames[])System.Enum.GetValues(typeof(SkillNames));
         foreach (SkillNames skillName in skillNames)
         {
            if (skillName != SkillNames.None && Array.IndexOf(kSkillsToNotBoost, skillName) < 0)
            {
               bm.Actor.SkillManager.AddToSkillGainModifier(skillName, kHiveMindSkillMultiplier);
            }
         }

         // CreateBuffInstance supplies this instance type, which holds the effect so that removal
         // can stop it.
         BuffInstanceHiveMind bih = bi as BuffInstanceHiveMind;
         bih.mVfx = VisualEffect.Create("ep9BuffHiveMind_main");
         bih.mVfx.ParentTo(bm.Actor, Sim.FXJoints.Head);
         bih.mVfx.Start();

         base.OnAddition(bm, bi, travelReaddition);
      }

      public override void OnRemoval(BuffManager bm, BuffInstance bi)
      {
         // Mirrors the OnAddition loop, so each modifier goes back to its earlier value.
         SkillNames[] skillNames = (SkillNames[])System.Enum.GetValues(typeof(SkillNames));
         foreach (SkillNames skillName in skillNames)
         {
            if (skillName != SkillNames.None && Array.IndexOf(kSkillsToNotBoost, skillName) < 0)
            {
               bm.Actor.SkillManager.SubtractFromSkillGainModifier(skillName, kHiveMindSkillMultiplier);
            }
         }
         // Disposing before base.OnRemoval stops and releases the head effect.
         bi.Dispose(bm);
         base.OnRemoval(bm, bi);
      }

      public override BuffInstance CreateBuffInstance()
      {
         return new BuffInstanceHiveMind(this, BuffGuid, EffectValue, TimeoutSimMinutes);
      }

      public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
      {
         base.OnTimeout(bm, bi, reason);
      }

      #endregion

      #region BuffInstance
      public class BuffInstanceHiveMind : BuffInstance
      {
         /// <summary>
         /// Null until OnAddition creates it. Dispose stops, disposes and clears it, so a second
         /// Dispose leaves it alone.
         /// </summary>
         public VisualEffect mVfx;

         public BuffInstanceHiveMind()
            : base()
         {
         }
         public BuffInstanceHiveMind(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
            : base(buff, buffGuid, effectValue, timeoutCount)
         {
         }

         public override BuffInstance Clone()
         {
            return new BuffInstanceHiveMind(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
         }

         public override void Dispose(BuffManager bm)
         {
            if (mVfx != null)
            {
               mVfx.Stop();
               mVfx.Dispose();
               mVfx = null;
            }

            base.Dispose(bm);
         }

      }
      #endregion
   }
}
