using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Interactions
{
  public static class MetaInteractionDefinitionUtilities 
  {
    // Special code for unusual cases.
    // To save either space or time, we use the InteractionInstanceParameters
    // struct as a property bag for any special parameters. 
    // Most interactions don't use it for anything other than passing about the
    // Actor and Target, but a small amount of special-case code can use the 
    // additional fields 
    internal static InteractionTestResult SpecialCaseTests(Sim actor, IGameObject target, InteractionInstanceParameters parameters)
    {
      // A target that is itself a Lot is checked directly rather than through LotCurrent.
      Lot lot = target as Lot;

      // LotCurrent may be null, in which case the rent check is skipped.
      if (lot == null && target is GameObject)
      {
        lot = (target as GameObject).LotCurrent;
      }

      // Only a Lot or a GameObject yields a lot, so other targets skip the rent check and go
      // straight to the disabled check.
      if (lot != null && Sims3.Gameplay.Core.RentScheduler.IsAllowedOnLotNow(actor, lot) == false)
      {
        return InteractionTestResult.Special_LotIsRented;
      }

      // The rent refusal comes first, so a rented lot reports Special_LotIsRented even when
      // interactions are also disabled.
      if (target.InteractionsAreDisabled(ref parameters))
      {
        return InteractionTestResult.Special_InteractionsDisabled;
      }

      return InteractionTestResult.Pass;
    }

  }
}
