/*
 * Adult magic broom that differs from its base only in its own effect names and its own tuning
 * instances.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Objects.Vehicles
{
  public class CheapAdultBroom : AdultMagicBroom
  {
    /// <summary>
    /// Names for the normal and the long broom effects returned to the inherited broom code.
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
    [TunableComment("Environment tuning for the cheap Magic Broom")]
    public new static EnvironmentMotive kEnvironmentTuning =
      new EnvironmentMotive();

    [Tunable]
    [TunableComment("CarTunables for the cheap Magic Broom")]
    public new static CarTunables kBroomTuning =	new CarTunables();

    public override GameObject.EnvironmentMotive EnvironmentTuning
    {
      get
      {
        return CheapAdultBroom.kEnvironmentTuning;
      }
    }

    public override Vehicle.CarTunables CarTuning
    {
      get
      {
        return CheapAdultBroom.kBroomTuning;
      }
    }
  }
}
