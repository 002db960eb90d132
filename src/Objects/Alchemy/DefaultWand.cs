/*
 * Supplies the yellow-glow wand's tuning to MagicWand: each property override returns one static
 * field below, so a spell reads the field's value at the moment it asks.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Alchemy {
  // Yellow glow
  public class DefaultWand : MagicWand {
    #region DefaultWand Tunables
    [Tunable]
    [TunableComment("Percent chance that a spell cast with this wand will succeed, 0-100")]
    public static float kBaseSuccessChance = 80.0f;

    /// <summary>
    /// At the defaults 80 and 5, 20 percent of casts fail and 5 percent of those, 1 cast in 100,
    /// fail epically.
    /// </summary>
    [Tunable]
    [TunableComment("Percent chance that a fail will be an epic fail, 0-100")]
    public static float kEpicFailChance = 5.0f;

    /// <summary>
    /// Private, like kGlowVfxName, so it is reachable only through the overrides; 1 leaves motive
    /// drains unchanged.
    /// </summary>
    [Tunable]
    [TunableComment("Spell motive drains are multiplied by this number")]
    static float kMotiveDrainMultiplier = 1f;

    [Tunable]
    static string kGlowVfxName = "ep7WandGlowYellow_main";
    #endregion


    #region DefaultWand Properties
    public override float BaseSuccessChance {
      get { return kBaseSuccessChance; }
    }
    public override float BaseEpicFailChance {
      get { return kEpicFailChance; }
    }
    public override float MotiveDrainMultiplier {
      get { return kMotiveDrainMultiplier; }
    }
    public override string GlowVfxName {
      get { return kGlowVfxName; }
    }
    
    #endregion
    #region DefaultWand Constructors
    /// <summary>
    /// Reports WandType.Default, value 1; MagicHands reports the same value, so code that goes by
    /// wand type cannot tell the two apart.
    /// </summary>
    public DefaultWand() : base(WandType.Default) { }
    #endregion
  }
}
