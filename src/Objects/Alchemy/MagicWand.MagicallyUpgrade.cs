/*
 * Adds a spell interaction that installs an object upgrade by magic, along with the spell, motive
 * and wand enums that MagicWand uses. When a target's menu is built, Definition.AddInteractions
 * creates one Definition for each upgrade the target can take other than its current one, all
 * under a single localized submenu. GetInteractionName labels each entry by its upgrade. Test
 * hides the entry unless the actor is a witch with a wand, enough Spellcasting skill and an
 * unbroken, upgradable target, then applies checks for specific upgrades.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Alchemy {
  public abstract partial class MagicWand : GameObject, ICarryable, ICarryableUseGenericSwipe, INonPurgeableFromNPCInventory {
    #region MagicWand.MagicallyUpgrade
    public sealed partial class MagicallyUpgrade : Interaction<Sim, GameObject> {
      #region MagicWand.MagicallyUpgrade.Definition
      /// <summary>
      /// Each instance carries one chosen upgrade and its own menu path; the instances built in
      /// AddInteractions are the ones Test and GetInteractionName see with SelectedUpgrade set.
      /// </summary>
      private sealed class Definition : InteractionDefinition<Sim, GameObject, MagicWand.MagicallyUpgrade>,
        IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon {
        // Fields
        public Upgrade SelectedUpgrade;
        public string[] MenuPath;
        #region MagicWand.MagicallyUpgrade.Definition Constructors
        /// <summary>
        /// Leaves MenuPath and SelectedUpgrade at their defaults, so GetPath on this instance
        /// returns null.
        /// </summary>
        public Definition() { }

        public Definition(string path, Upgrade chosenUpgrade) {
          // A one-entry path, so every upgrade appears as an item under the same submenu.
          MenuPath = new string[] { path };
          SelectedUpgrade = chosenUpgrade;
        }
        #endregion
        #region MagicWand.MagicallyUpgrade.Definition Overrides
        public override string[] GetPath(bool isFemale) {
          return MenuPath;
        }

        protected override void AddInteractions(InteractionObjectPair iop, Sim actor,
          GameObject target, List<InteractionObjectPair> results
        ) {
          if (target.UpgradableComponent != null && target.UpgradableComponent.PossibleUpgrades != null) {
            foreach (Upgrade possibleUpgrade in target.UpgradableComponent.PossibleUpgrades) {
              // Skips the installed upgrade; for example, with three possible upgrades and one
              // installed, two entries are added.
              if (target.UpgradableComponent.CurrentUpgrade != possibleUpgrade) {
                // build the menu
                Definition definition = new Definition(MagicWand.LocalizeString(actor.IsFemale, "MagicallyUpgrade")
                  + Localization.Ellipsis, possibleUpgrade);
                results.Add(new InteractionObjectPair(definition, target));
              }
            }
          }
        }

        protected override string GetInteractionName(Sim s, GameObject target, InteractionObjectPair interaction) { 
          // The upgrade's own queue name is used, so entries in the submenu differ only by
          // upgrade.
          string upgradeLocKey = 
            target.Upgradable.GetInteractionQueueName(SelectedUpgrade);
          return upgradeLocKey;
        }

        protected override bool Test(Sim actor, GameObject target, bool isAutonomous,
          ref GreyedOutTooltipCallback greyedOutTooltipCallback
        ) {
          // Any false result here hides the entry with no tooltip; only the TV case below supplies
          // one.
          if(!actor.HasTrait(TraitNames.WitchHiddenTrait) ) {
            return false;
          }

          // The interaction is unavailable unless the actor has a wand
          if(!MagicWand.HasWand(actor)) {
            return false;
          }

          // kSpellLevels is indexed by the SpellType number, so Upgrade (value 9) reads
          // kSpellLevels[9]; reordering SpellType changes which level is required.
          if(actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < MagicWand.kSpellLevels[(int) MagicWand.SpellType.Upgrade]) {
            return false;
          }

          if(target.UpgradableComponent == null) {
            return false;
          }
          
          // A target without a Repairable component passes this check.
          if((target.Repairable != null) && target.Repairable.Broken) {
            return false;
          }

          switch(SelectedUpgrade) {
            case Upgrade.Unbreakable: {
              RepairableComponent component = target.Repairable;

              // Unbreakable is offered only while the object can still break.
              if(!component.HasChanceOfBreaking()) {
                return false;
              }
              break;
            }
            case Upgrade.BoostedChannelsOnTV: {
              // A target that is not a TV casts to null and passes; a TV that already has every
              // channel is greyed out with a reason instead of being hidden.
              ITelevision television = target as ITelevision;
                
              if((television != null) && television.HasAllChannels) {
                greyedOutTooltipCallback = delegate {
                  return Localization.LocalizeString(
                    "Gameplay/Objects/Electronics/TV/UpgradeBoostChannels:HasAllChannels");
                };
                return false;
              }

              break;
            }
          }

          // Upgrades not named in the switch need no extra check.
          return true;
        }
        #endregion
        #region MagicWand.MagicallyUpgrade.Definition IOverridesVisualType
        /// <summary>
        /// Together with the two icon members below, shows the entry in the trait style with the
        /// spellcasting talent PNG from the EP7 group.
        /// </summary>
        public InteractionVisualTypes GetVisualType {
          get {
            return InteractionVisualTypes.Trait;
          }
        }
        #endregion
        #region MagicWand.MagicallyUpgrade.Definition IHasTraitIcon
        // Methods        
        public ResourceKey GetTraitIcon(Sim actor, GameObject target) {
          return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
        }
        #endregion
        #region MagicWand.MagicallyUpgrade.Definition IHasMenuPathIcon Overrides
        public ResourceKey GetPathIcon(Sim actor, GameObject target) {
          return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
        }
        #endregion
      }
      #endregion
    }
    #endregion

    #region MagicWand Data Members
    /// <summary>
    /// Declaration order fixes the values, from Bladder 0 through Social 5.
    /// </summary>
    public enum MotiveSpellOrder {
      Bladder,
      Hunger,
      Energy,
      Hygiene,
      Fun,
      Social
    }

    // Define the number and order of spells here
    public enum SpellType {
      // Buffs
      GoodLuckCharm,
      LoveCharm,
      SunlightCharm,

      // Debuffs
      PestilenceCurse,

      // Damage
      FireBlast,
      IceBlast,
      Toadify,

      // Debuffs
      HauntingCurse,
      SpellDuel,

      // Special
      Upgrade,
      Reanimate,
      Convert,
      Restoration,

      MotiveCharm,
      MotiveCurse,
      /// <summary>
      /// Stays last so its value, 15, equals the number of spell types above it; the spell values
      /// run from GoodLuckCharm 0 to MotiveCurse 14.
      /// </summary>
      NumSpellTypes
    }

    public enum WandType {
      /// <summary>
      /// Invalid is 0, so a WandType field that is never assigned reads as Invalid; the named wands
      /// run from Default 1 to FancyIridescent 9.
      /// </summary>
      Invalid = 0,
      Default,
      BasicCrimson,
      BasicArgent,
      BasicAzure,
      FancyGolden,
      FancyCrystal,
      FancyVerdant,
      FancyIvory,
      FancyIridescent,
    }
    #endregion
  }
}
