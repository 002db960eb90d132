/*
 * Makes a Sim carrying this buff spread school pride. OnAddition creates a ReactionBroadcaster
 * around the actor with UniversityMascotSituation.kMascotBroadcasterParams, passing
 * ApplySchoolPrideBuff and RemoveSchoolPrideBuff as its two callbacks. The broadcaster is held by
 * the BuffInstanceJuniorMascot and disposed through that instance when the buff is removed.
 */
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
   public class BuffJuniorMascot : Buff
   {
      public BuffJuniorMascot(BuffData info)
         : base(info)
      {
      }
      public override BuffInstance CreateBuffInstance()
      {
         return new BuffInstanceJuniorMascot(this, BuffGuid, EffectValue, TimeoutSimMinutes);
      }

      public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
      {
         BuffInstanceJuniorMascot schoolPride = bi as BuffInstanceJuniorMascot;
         // base.OnAddition is not called here; only the broadcaster is set up.
         schoolPride.mMascotReactionBroadcaster = new ReactionBroadcaster(bm.Actor, UniversityMascotSituation.kMascotBroadcasterParams,
             new ReactionBroadcaster.BroadcastCallback(ApplySchoolPrideBuff), new ReactionBroadcaster.BroadcastCallback(RemoveSchoolPrideBuff));
      }

      /// <summary>
      /// The null checks make this a no-op for a missing Sim or for one without a buff manager.
      /// </summary>
      public static void ApplySchoolPrideBuff(Sim s, ReactionBroadcaster rb)
      {
         if (s == null || s.BuffManager == null)
         {
            return;
         }

         s.BuffManager.AddElement(BuffNames.SchoolPride, Origin.FromUniversityMascot);
      }


      public static void RemoveSchoolPrideBuff(Sim s, ReactionBroadcaster rb)
      {
         if (s == null || s.BuffManager == null)
         {
            return;
         }

         // Guarded the same way as ApplySchoolPrideBuff.
         s.BuffManager.RemoveElement(BuffNames.SchoolPride);
      }

      public override void OnRemoval(BuffManager bm, BuffInstance bi)
      {
         // Disposing first releases the broadcaster before the base removal runs.
         bi.Dispose(bm);
         base.OnRemoval(bm, bi);
      }
      #region Buff Instance

      public class BuffInstanceJuniorMascot : BuffInstance
      {
         #region Members

         /// <summary>
         /// Owned by this instance, and internal so the outer buff can set it in OnAddition.
         /// </summary>
         internal ReactionBroadcaster mMascotReactionBroadcaster = null;
         #endregion

         public BuffInstanceJuniorMascot()
            : base()
         {
         }

         public BuffInstanceJuniorMascot(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
            : base(buff, buffGuid, effectValue, timeoutCount)
         {
         }

         public override BuffInstance Clone()
         {
            return new BuffInstanceJuniorMascot(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
         }

         /// <summary>
         /// Clears the field after disposing, so repeated calls do nothing. Unlike
         /// BuffInstanceHiveMind, it does not call base.Dispose.
         /// </summary>
         public override void Dispose(BuffManager bm)
         {
            if (mMascotReactionBroadcaster != null)
            {
               mMascotReactionBroadcaster.Dispose();
               mMascotReactionBroadcaster = null;
            }
         }
      }
      #endregion
   }
}
