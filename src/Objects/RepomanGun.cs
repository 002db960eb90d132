/*
 * Holds one visual effect attached to a game object. OnStartup creates the effect, StartFx and
 * StopFx turn it on and off, and Dispose tears it down. CreateFx releases any existing effect
 * before making a new one, so mGunEffect only ever holds a single effect. StartFx and StopFx do
 * nothing while no effect exists.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.Gameplay.Situations;
using Responder = Sims3.UI.Responder;

namespace Sims3.Gameplay.Objects
{
   public class RepomanGun : GameObject
   {
      /// <summary>
      /// The effect attached to this object. It is null until CreateFx runs and again after
      /// DisposeFx.
      /// </summary>
      private VisualEffect mGunEffect;

      public RepomanGun()
      {
      }

      public override void OnStartup()
      {
         this.CreateFx("repoGun");
      }

      public override void Dispose()
      {
         this.DisposeFx();

         base.Dispose();
      }

      public void CreateFx(string effectName)
      {
         // Without this release, a second CreateFx call would overwrite the field while the old
         // effect was still attached and running.
         this.DisposeFx();
         this.mGunEffect = VisualEffect.Create(effectName);
         // The effect is parented to a fixed slot on this object, so it follows the object.
         this.mGunEffect.ParentTo(this, (Slot)831137836u);
      }

      private void DisposeFx()
      {
         if (this.mGunEffect != null)
         {
            this.mGunEffect.Stop(VisualEffect.TransitionType.SoftTransition);
            this.mGunEffect.Dispose();
            this.mGunEffect = null;
         }
      }

      public void StartFx()
      {
         if (this.mGunEffect != null)
         {
            this.mGunEffect.Start();
         }
      }

      public void StopFx()
      {
         if (this.mGunEffect != null)
         {
            this.mGunEffect.Stop();
         }
      }
   }
}
