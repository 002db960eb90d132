/*
 * Defines the wand with the strongest fixed tuning of the family: certain base success, no epic
 * fails and halved motive drains. As with the other wands, each property override returns one
 * static field. The class also carries the IHiddenInInventory and INotTransferableOnDeath
 * interfaces, which the colored wands lack.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Queries = Sims3.SimIFace.Queries;
using Urnstone = Sims3.Gameplay.Objects.Urnstone;
using Trait = Sims3.Gameplay.ActorSystems.Trait;
using Vector3 = Sims3.SimIFace.Vector3;

// Not a vanilla wand
namespace Sims3.Gameplay.Objects.Alchemy {
  public class MagicHands : MagicWand, IHiddenInInventory, INotTransferableOnDeath {
    #region MagicHands Tunables
    [Tunable]
    [TunableComment("Percent chance that a spell cast with this wand will succeed, 0-100")]
    public static float kBaseSuccessChance = 100f;

    /// <summary>
    /// With success at 100 there are no base fails, so this 0 matters only if the success value is
    /// lowered; even at 90 success, no fail would be epic.
    /// </summary>
    [Tunable]
    [TunableComment("Percent chance that a fail will be an epic fail, 0-100")]
    public static float kEpicFailChance = 0f;

    /// <summary>
    /// 0.5 halves each spell motive drain, so a drain of 10 becomes 5.
    /// </summary>
    [Tunable]
    [TunableComment("Spell motive drains are multiplied by this number")]
    static float kMotiveDrainMultiplier = 0.5f;

    /// <summary>
    /// Same effect name as IridescentWand, so the two glow alike.
    /// </summary>
    [Tunable]
    static string kGlowVfxName = "ep7WandGlowRainbow_main";
    #endregion


    #region MagicHands Properties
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
    #region MagicHands Constructors
    /// <summary>
    /// Reports WandType.Default, the same value as DefaultWand, so code that goes by wand type
    /// treats the two alike.
    /// </summary>
    public MagicHands() : base(WandType.Default) { }
    #endregion
  }
}
