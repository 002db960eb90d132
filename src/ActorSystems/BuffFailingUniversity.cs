/*
 * Warns a Sim once about losing financial aid when this buff is added. Only Sims with a degree
 * manager whose aid type is neither None nor Grant get the notification. HasBeenWarnedOfFailure
 * stops the warning from repeating.
 */
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ActorSystems
{
   public class BuffFailingUniversity : Buff
   {
      public BuffFailingUniversity(Buff.BuffData info)
         : base(info)
      {
      }

      public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
      {
         if (bm.Actor.DegreeManager != null && bm.Actor.DegreeManager.GetFinacialAidType() != FinancialAidtype.None && bm.Actor.DegreeManager.GetFinacialAidType() != FinancialAidtype.Grant)
         {
            if (!bm.Actor.DegreeManager.HasBeenWarnedOfFailure)
            {
               // The flag is set before the notice is shown, so later additions skip the warning.
               bm.Actor.DegreeManager.HasBeenWarnedOfFailure = true;
               string message2 = Localization.LocalizeString(bm.Actor.IsFemale, "Gameplay/Excel/Notifications/Notifications:LosingScholarship", new object[] { bm.Actor });
               // Shown only if the actor is selectable.
               bm.Actor.ShowTNSIfSelectable(message2, StyledNotification.NotificationStyle.kSystemMessage);
            }
         }

         base.OnAddition(bm, bi, travelReaddition);
      }

      public override void OnRemoval(BuffManager bm, BuffInstance bi)
      {
         // Only defers to the base, so removal leaves HasBeenWarnedOfFailure set.
         base.OnRemoval(bm, bi);
      }
   }
}
