/*
 * Tracks a mature mermaid drying out, through a custom instance whose countdown can be held back
 * or reset. On each timeout update, this happens only when GameUtils.IsInstalled reports
 * ProductVersion.EP10 and a target Sim exists. Swimming in a pool or playing in the ocean leaves
 * the count alone. Being outside with seasons enabled at or above
 * OccultMermaid.kTemperatureForDryingUpBuff resets the count to the full TimeoutSimMinutes.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using static Sims3.Gameplay.Core.Terrain;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Seasons;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
   public class BuffDryingUp : Buff
   {
      public BuffDryingUp(BuffData info)
         : base(info)
      {
      }
      #region Override Methods

      /// <summary>
      /// Only the mature-mermaid check applies here, and PermaMermaid Sims are not excluded.
      /// </summary>
      public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
      {
         // don't shouldadd buff if sim is not a mermaid(this can happen when converting a mermaid sim into another sim type
         if (!bm.Actor.SimDescription.IsMatureMermaid)
            return false;

         return base.ShouldAdd(bm, axisEffected, moodValue);
      }
      public override BuffInstance CreateBuffInstance()
      {
         return new BuffInstanceDryingUp(this, BuffGuid, EffectValue, TimeoutSimMinutes);
      }
      #endregion

      #region BuffInstance
      public class BuffInstanceDryingUp : BuffInstance
      {

         /// <summary>
         /// Stays null until SetTargetSim is called, and OnTimeOutUpdated does nothing while it is
         /// null.
         /// </summary>
         private SimDescription mTargetSim = null;

         public BuffInstanceDryingUp()
            : base()
         {

         }

         public BuffInstanceDryingUp(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
            : base(buff, buffGuid, effectValue, timeoutCount)
         {

         }

         public override BuffInstance Clone()
         {
            // The target sim is not passed on, so a clone has none until SetTargetSim is called
            // again.
            return new BuffInstanceDryingUp(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
         }

         #region BuffInstanceOverrides

         public override void SetTargetSim(SimDescription targetSim)
         {
            mTargetSim = targetSim;
         }


         public override void OnTimeOutUpdated()
         {
            // Every adjustment below is gated on this product check. Without it the countdown runs
            // unchanged.
            if (GameUtils.IsInstalled(ProductVersion.EP10))
            {
               if (mTargetSim != null)
               {
                  Sim sim = mTargetSim.CreatedSim;
                  if (sim != null)
                  {
                     // we're refilled so we shouldn't do anything
                     if ((sim.Posture is SwimmingInPool) ||
                         (sim.CurrentInteraction is PlayInOcean))
                     {
                        // Returning early leaves mTimeoutCount untouched while the Sim is in
                        // water.
                        return;
                     }
                     else if (mTargetSim.CreatedSim.IsOutside && 
                         SeasonsManager.Enabled && (SeasonsManager.Temperature >= OccultMermaid.kTemperatureForDryingUpBuff))
                     {
                        // Restoring the full timeout on each qualifying update keeps the buff from
                        // expiring. For example, with a 60 minute timeout the count goes back to
                        // 60 on every update while the Sim is outside in the heat.
                        mTimeoutCount = mBuff.TimeoutSimMinutes;
                     }
                  }
               }
            }
         }
         #endregion
      }

      #endregion
   }
}
