/*
 * Base for service vehicles that carry a siren light effect. Each subclass names the effect,
 * OnCreation creates it on the _FX_2 slot and starts it, and Dispose stops and releases it before
 * the base disposal runs.
 */
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Situations;
using Sims3.UI.Controller;
using Responder = Sims3.UI.Responder;
using Sims3.Gameplay.UI;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Vehicles
{
   public abstract class CarServiceWithSiren : CarService
   {
      private VisualEffect mSirenEffect;
      /// <summary>
      /// Computed once by hashing the slot name and shared by every siren car.
      /// </summary>
      private static Slot mFxSlot = (Slot)ResourceUtils.HashString32("_FX_2");

      public abstract string SirenEffectName { get; }

      public override void OnCreation()
      {
         base.OnCreation();

         // Reads the subclass's SirenEffectName, so each concrete type picks its own lights.
         mSirenEffect = VisualEffect.Create(SirenEffectName);
         mSirenEffect.ParentTo(this, mFxSlot);
         mSirenEffect.Start();
      }

      public override void Dispose()
      {
         // The field is null if OnCreation never ran, so the check lets Dispose still reach the
         // base disposal.
         if (mSirenEffect != null)
         {
            mSirenEffect.Stop();
            mSirenEffect.Dispose();
            mSirenEffect = null;
         }

         base.Dispose();
      }
   }
}
