/*
 * A car on CarOwnable that supplies its tuning, the "sports" audio suffix, sports key-chirp sounds
 * and three passenger slots, and it turns on the new-car smell. It also replaces the headlight
 * routine: two named effects are attached to FX slots 0 and 1, and each is created only while its
 * field is still null.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.EventSystem;
using Responder = Sims3.UI.Responder;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
   public class CarMoviesSuper : CarOwnable
   {
      /// <summary>
      /// Effect names used by TurnHeadlightsOn, the first for FX slot 0 and the second for FX slot
      /// 1.
      /// </summary>
      private string headlightEffectName0 = "sp9CarLight0";
      private string headlightEffectName1 = "sp9CarLight1";
      [TunableAttribute]
      public static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
      public static string kCarAudioSuffix = "sports";
      public static Slot[] mPassengerSlots = new Slot[] { (Slot)2820733092u,
                                                          (Slot)2820733093u,
                                                          (Slot)2820733090u };

      public override Vehicle.CarTunables CarTuning
      {
         get { return kCarTuning; }
      }

      protected override string CarAudioSuffix
      {
         get
         {
            return kCarAudioSuffix;
         }
      }

      public override Slot[] GetPassengerSlots()
      {
         return mPassengerSlots;
      }

      protected override string GetInChirpSoundName
      {
         get
         {
            return "veh_keys_car_open_sports";
         }
      }
      protected override string GetOutChirpSoundName
      {
         get
         {
            return "veh_keys_car_close_sports";
         }
      }

      protected override bool ShouldAddNewCarSmell
      {
         get
         {
            return true;
         }
      }

      protected override void TurnHeadlightsOn()
      {
         // The material is set on every call, even when both light effects already exist.
         this.SetMaterial("Default");
         // Because of the null check, a repeat call leaves an existing effect alone instead of
         // stacking a second one on the same slot.
         if (this.mHeadlightEffect0 == null)
         {
            this.mHeadlightEffect0 = VisualEffect.Create(this.headlightEffectName0);
            this.mHeadlightEffect0.ParentTo(this, Car.FxSlots._FX_0);
            this.mHeadlightEffect0.Start();
         }
         // Checked separately from the first light, so a call where only one effect exists creates
         // just the missing one.
         if (this.mHeadlightEffect1 == null)
         {
            this.mHeadlightEffect1 = VisualEffect.Create(this.headlightEffectName1);
            this.mHeadlightEffect1.ParentTo(this, Car.FxSlots._FX_1);
            this.mHeadlightEffect1.Start();
         }
      }
   }
}
