/*
 * Adult magic broom marked IHiddenInInventory that reuses the cheap broom's effect names but keeps
 * its own tuning instances.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Objects.Vehicles
{
  public class HiddenAdultBroom : AdultMagicBroom, IHiddenInInventory
  {
    /// <summary>
    /// These are the same effect names as CheapAdultBroom, so the two brooms show identical
    /// effects.
    /// </summary>
    public override string BroomVfxName
    {
      get
      {
        return "ep7BroomCheap_main";
      }
    }

    public override string BroomLongVfxName
    {
      get
      {
        return "ep7BroomCheapLong_main";
      }
    }

    /// <summary>
    /// Because of new, this hides the base static field; only the overriding properties below
    /// return it, so code that reads the base field directly still sees the base tuning.
    /// </summary>
    [Tunable]
    [TunableComment("Environment tuning for the hidden Magic Broom")]
    public new static EnvironmentMotive kEnvironmentTuning =
      new EnvironmentMotive();

    [Tunable]
    [TunableComment("CarTunables for the hidden Magic Broom")]
    public new static CarTunables kBroomTuning = new CarTunables();

    public override GameObject.EnvironmentMotive EnvironmentTuning
    {
      get
      {
        return HiddenAdultBroom.kEnvironmentTuning;
      }
    }

    public override Vehicle.CarTunables CarTuning
    {
      get
      {
        return HiddenAdultBroom.kBroomTuning;
      }
    }
  }
}
