/*
 * Child magic broom marked IHiddenInInventory, with a single training effect name and its own
 * tuning instances.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Objects.Vehicles
{
  public class HiddenChildBroom : ChildMagicBroom, IHiddenInInventory
  {
    /// <summary>
    /// Both the normal and the long effect properties return this same name, so this broom has no
    /// separate long-effect variant.
    /// </summary>
    public override string BroomVfxName
    {
      get
      {
        return "ep7BroomTraining_main";
      }
    }

    public override string BroomLongVfxName
    {
      get
      {
        return "ep7BroomTraining_main";
      }
    }

    /// <summary>
    /// The environment tuning for the hidden child magic broom
    /// </summary>
    [Tunable]
    [TunableComment("Environment tuning for the hidden child Magic Broom")]
    public new static EnvironmentMotive kHiddenEnvironmentTuning = new EnvironmentMotive();

    /// <summary>
    /// The car tuning for the hidden child magic broom
    /// </summary>
    [Tunable]
    [TunableComment("CarTunables for the hidden child Magic Broom")]
    public new static CarTunables kHiddenBroomTuning = new CarTunables();

    /// <summary>
    /// Returns kHiddenEnvironmentTuning, which has a different name from the kEnvironmentTuning
    /// fields on the adult brooms; tuning for this broom is set through that field.
    /// </summary>
    public override GameObject.EnvironmentMotive EnvironmentTuning
    {
      get
      {
        return HiddenChildBroom.kHiddenEnvironmentTuning;
      }
    }

    /// <summary>
    /// Returns kHiddenBroomTuning rather than any inherited broom tuning.
    /// </summary>
    public override Vehicle.CarTunables CarTuning
    {
      get
      {
        return HiddenChildBroom.kHiddenBroomTuning;
      }
    }
  }
}
