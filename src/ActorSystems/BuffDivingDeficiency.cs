/*
 * Stage that leads into AdaptingToLand for mature mermaids. It is refused for non-mature mermaids
 * and PermaMermaid Sims. When it times out it adds the AdaptingToLand buff with the not-diving
 * origin, which starts that buff's own countdown toward the loss of mermaid status.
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
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.EventSystem;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.CelebritySystem;

namespace Sims3.Gameplay.ActorSystems
{
   public class BuffDivingDeficiency : Buff
   {

      public BuffDivingDeficiency(BuffData info)
         : base(info)
      {
      }

      #region Override Methods
      /// <summary>
      /// Uses the same gate as BuffAdaptingToLand.ShouldAdd, so any Sim that can carry this buff
      /// also passes the check for the stage it hands off to.
      /// </summary>
      public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
      {
         // don't shouldadd buff if sim is not a mermaid(this can happen when converting a mermaid sim into another sim type
         if (!bm.Actor.SimDescription.IsMatureMermaid || bm.Actor.TraitManager.HasElement(TraitNames.PermaMermaid))
            return false;

         return base.ShouldAdd(bm, axisEffected, moodValue);
      }
      public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
      {
         // The next stage is added before base.OnTimeout, unlike the breathing buffs, which call
         // the base first.
         bm.AddElement(BuffNames.AdaptingToLand, Origin.FromNotDiving);
         base.OnTimeout(bm, bi, reason);
      }

      #endregion
   }
}
