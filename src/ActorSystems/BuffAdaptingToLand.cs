/*
 * Runs the out-of-water countdown for mature mermaids. The buff is refused for Sims that are not
 * mature mermaids or that have the PermaMermaid trait. Each application gets a
 * BuffInstanceAdaptingToLand, which shows a one-time notification once fewer than
 * kMinutesBeforeTimeOut minutes remain. When the timeout fires, the actor's mermaid occult is
 * removed through OccultMermaid.RemoveMermaidOccultWithVortex. The warning only reaches a Sim
 * after SetTargetSim has supplied one.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.EventSystem;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Vehicles;


namespace Sims3.Gameplay.ActorSystems
{
	public class BuffAdaptingToLand : Buff
	{
      #region Tunables

			/// <summary>
			/// Compared with the instance's remaining mTimeoutCount. With the default of 20, the
			/// warning fires on the first update where fewer than 20 Sim minutes are left.
			/// </summary>
			[Tunable]
      [TunableComment("Number of Sim minutes before time out to give warning")]
			private static float kMinutesBeforeTimeOut = 20f;

      #endregion

      #region Override Methods

      public BuffAdaptingToLand(BuffData info)
         : base(info)
      {
      }

      /// <summary>
      /// Rejects non-mature mermaids and PermaMermaid Sims before the base checks, so the countdown
      /// never starts for them.
      /// </summary>
      public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
      {
         // don't shouldadd buff if sim is not a mermaid(this can happen when converting a mermaid sim into another sim type
         // or if the Sim is a permamermaid since they don't have this buff
         if (!bm.Actor.SimDescription.IsMatureMermaid || bm.Actor.TraitManager.HasElement(TraitNames.PermaMermaid))
            return false;

         return base.ShouldAdd(bm, axisEffected, moodValue);
      }

      public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
      {
        // Expiry ends the actor's mermaid status instead of only dropping the buff.
        OccultMermaid.RemoveMermaidOccultWithVortex(bm.Actor);
        base.OnTimeout(bm, bi, reason);
      }

      public override BuffInstance CreateBuffInstance()
      {
         // Returns the custom instance so the warning flag and target sim are kept per
         // application.
         return new BuffInstanceAdaptingToLand(this, BuffGuid, EffectValue, TimeoutSimMinutes);
      }

      #endregion

      #region BuffInstance
      public class BuffInstanceAdaptingToLand : BuffInstance
      {
         #region Members
         /// <summary>
         /// Latches after the first update past the threshold, so the notification is shown at most
         /// once per instance.
         /// </summary>
         private bool mWarningTriggered;
         private SimDescription mTargetSim;
         #endregion

         public BuffInstanceAdaptingToLand()
            : base()
         {

         }

         public BuffInstanceAdaptingToLand(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
            : base(buff, buffGuid, effectValue, timeoutCount)
         {
             mWarningTriggered = false;
         }

         #region BuffInstance Overrides

         public override void SetTargetSim(SimDescription targetSim)
         {
            mTargetSim = targetSim;
         }

         public override SimDescription TargetSim
         {
            get { return mTargetSim; }
         }

         /// <summary>
         /// The clone is built from the buff, guid, effect value and remaining timeout, so its
         /// warning flag and target sim start unset.
         /// </summary>
         public override BuffInstance Clone()
         {
            return new BuffInstanceAdaptingToLand(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
         }

        public override void OnTimeOutUpdated()
        {
            // Example: a 60 minute timeout counts down, and the first update with the count below
            // 20 and the flag still false enters this block.
            if (!mWarningTriggered && (mTimeoutCount < kMinutesBeforeTimeOut))
            {
                if (mTargetSim != null && mTargetSim.CreatedSim != null)
                {
                    Sim sim = mTargetSim.CreatedSim;
                    sim.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Excel/Notifications/Notifications:AdaptingToLand"), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, sim.ObjectId);
                }

                // This is set even when no Sim is instantiated, so a missing Sim means the warning
                // is skipped rather than retried.
                mWarningTriggered = true;
            }
        }
        #endregion
    }

     #endregion
  }
}
