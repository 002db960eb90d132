/*
 * Defines an abstract carryable, placeable inventory wand for spellcasting. Subclasses supply base
 * success and epic-fail chances, a motive drain multiplier and a glow effect name, and the shared
 * code turns these into per-cast odds adjusted by skill, spell level, magic buffs, a trait and the
 * moon phase. GetWandToUse picks which inventory wand a caster uses, PrepareForUse takes it out of
 * the inventory and marks the witch as casting, and FinishUsing must follow to undo each step and
 * put the wand back. The nested PracticeSpellCasting interaction follows that pairing: it places
 * an invisible jig, routes the Sim to it, optionally sets up a tip jar and audience, loops a
 * practice animation until time runs out or magic is depleted, and its Cleanup releases what it
 * created.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay.Core;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Skills;
using static Sims3.UI.StyledNotification;
using Sims3.SimIFace;
using buffNames = Sims3.Gameplay.ActorSystems.BuffNames;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay.UI;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public abstract partial class MagicWand : GameObject,  ICarryable, ICarryableUseGenericSwipe, IPlaceableObject, INonPurgeableFromNPCInventory
    { 
        #region Constants
        /// <summary>
        /// Returned by CarryRouteToObjectRadius, so it sets how close a Sim routes before picking
        /// the wand up.
        /// </summary>
        [Tunable, TunableComment("Distance away from the magic wand that the sim will route to in order to swipe at it.")]
        private static float kRouteRadiusToPickUp = 1;
        /// <summary>
        /// Added per skill level in both SuccessChance overloads; with the default 2, a level 5
        /// caster gains 10.
        /// </summary>
        [TunableComment("Each level of Spellcasting skill increases success chance of spells by this percent"), Tunable]
        private static float kSkillLevelSuccessRateMultiplier = 2;
        /// <summary>
        /// Subtracted per spell level in SuccessChance; a level 3 spell at the default 2 costs 6.
        /// </summary>
        [TunableComment("Each level of the spell decreases success chance by this percent"), Tunable]
        private static float kSpellLevelSuccessRateMultiplier = 2;
        
        /// <summary>
        /// Applied only when DepletedMagic is absent, because DepletedMagic makes SuccessChance
        /// return 0 before any term is summed.
        /// </summary>
        [Tunable, TunableComment("When a witch has the DangerouslyLowOnMagic buff, spells are this % more likely to fail. Range: 0-100")]
        public static float kDangerouslyLowExtraSpellFailChance = 20;
        /// <summary>
        /// Added in EpicFailChance on top of the wand's BaseEpicFailChance.
        /// </summary>
        [Tunable, TunableComment("When a witch has the DepletedMagic buff, spells always fail, and are this % more likely to epic fail. Range: 0-100")]
        public static float kDepletedExtraEpicFailChance = 20;

        public static readonly Slot kTipOfWandSlot = Slots.Hash("_FX_tip");
        public static readonly Slot kWandTopJoint = Slots.Hash("_FX_top");
        public static readonly Slot kWandParticleJoint = Slots.Hash("_FX_particle");
        public static readonly Slot kWandStoragePointSlot = Slots.Hash("_storagePoint");
        #endregion Constants

        #region Members
        /// <summary>
        /// Created in PrepareForUse and stopped, disposed and cleared in FinishUsing; it stays null
        /// for MagicHands, which gets no glow.
        /// </summary>
        protected SimIFace.VisualEffect mGlowEffect;
        private bool mBeingPlaced;
        private bool mPlaced;
        /// <summary>
        /// The initializer gives Default, but each constructor overwrites it: the parameterless one
        /// sets Invalid, the other the passed type. SimsHasAMagicWandOfType compares against this
        /// field.
        /// </summary>
        private WandType mWandType = WandType.Default;
        #endregion Members

        #region Localized Strings
        /// <summary>
        /// Prefixes the name with the class key and a colon, so name "Foo" looks up
        /// "Gameplay/Objects/Alchemy/MagicWand:Foo".
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

        private const string sLocalizationKey = "Gameplay/Objects/Alchemy/MagicWand";
        #endregion Localized Strings

        #region Constructors & Overrides
        public MagicWand()
        {
            mWandType = WandType.Invalid;
        }

        public MagicWand(WandType type)
        {
            mWandType = type;
        }

        public override void OnCreation()
        {
            // "pillowOn" is the resting geometry; PrepareForUse switches to "pillowOff" while the
            // wand is in hand, and FinishUsing and DoReset restore "pillowOn".
            SetGeometryState("pillowOn");
            base.OnCreation();
        }
        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void DoReset (GameObject.ResetInformation resetInformation)
        {
            // Restores the resting geometry so a wand reset mid-cast does not keep the in-hand
            // state.
            SetGeometryState("pillowOn");
            base.DoReset(resetInformation);
        }

        public override void OnStartup()
        {
            // The item component is added first because ItemComp is used further down to install
            // the inventory callback.
            this.AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
            AddInteraction(PutInInventory.Singleton);
            // Placing is offered only from the inventory, while putting away is offered on the
            // world object.
            AddInventoryInteraction(IPlaceableObject_Place.Singleton);

            /* PlaceableObjects */
            PlaceableObjectUtil.OnStartup(this);

            /* ItemComp */
            ItemComp.CanAddToInventoryDelegate = new ItemComponent.CanAddToInventoryCallback(CanAddToInventory);

            AddInventoryInteraction(SetAsFavoriteWand.Singleton);
            AddInteraction(AttemptToCastSpell.Singleton);
            // AttemptToCastSpell is registered twice so it is offered both on the world object and
            // from the inventory.
            AddInventoryInteraction(AttemptToCastSpell.Singleton);

            base.OnStartup();
        }
        #endregion Constructors & Overrides

        #region Methods
        #region SpellLevels
        /// <summary>
        /// Indexed by (int)SpellType in SuccessChance and GetSpellLevel, so its order must match
        /// the SpellType enum values; the default holds 13 entries.
        /// </summary>
        [Tunable, TunableComment("Skill level at which spells unlock, in the following order: Good Luck Charm, Love Charm, Sunlight Charm, Pestilence Curse, Fire Blast, Ice Blast, Toadify, Haunting Curse, Spellcasting Duel, Upgrade, Reanimate, Convert, Restoration")]
        public static int[] kSpellLevels = { 1, 1, 2, 2, 3, 3, 4, 4, 5, 3, 5, 4, 3 };
        [Tunable, TunableComment("Skill level at which motive charms unlock, in the following order: Bladder, Hunger, Energy, Hygiene, Fun, Social")]
        public static int[] kMotiveCharmUnlockLevels = { 1, 2, 3, 4, 5, 6 };
        [Tunable, TunableComment("Skill level at which motive curses unlock, in the following order: Bladder, Hunger, Energy, Hygiene, Fun, Social")]
        public static int[] kMotiveCurseUnlockLevels = { 1, 2, 3, 4, 5, 6 };
        #endregion
        
        [Tunable, TunableComment("Spellcasting level at which Sim starts using expert spell animations")]
        public static int kExpertLevel = 5;
        [Tunable, TunableComment("Time, in minutes, that a Sim will practice spellcasting, unless the player drags the interaction")]
        private static int kDefaultPracticeTime = 60;
        [Tunable, TunableComment("Minimum rounds of spellcasting duel")]
        private static int kMinNumRounds = 6;
        [Tunable, TunableComment("Maximum rounds of spellcasting duel")]
        private static int kMaxNumRounds = 16;
        [Tunable, TunableComment("Minimum random throw for spellcasting duel")]
        private static float kMinRandomThrow = 0;
        [Tunable, TunableComment("Maximum random throw for spellcasting duel")]
        private static float kMaxRandomThrow = 10;

        /// <summary>
        /// Indexed by World.GetLunarPhase(), which must return 0 to 7 for this eight-entry array;
        /// the value is added straight to the success chance, e.g. +0.2 at full moon and -0.2 at
        /// new moon.
        /// </summary>
        [Tunable, TunableComment("Added to spell success rate based on phase of the moon, in this order: FullMoon, WaxingCrescent, FirstQuarter, WaxingGibbous, NewMoon, WaningGibbous, ThirdQuarter, WaningCrescent")]
        private static float[] kMoonPhaseSuccessRateModifier = new float[8] { 0.2f, 0, 0, 0, -0.2f, 0, 0, 0 };
        /// <summary>
        /// Also indexed by World.GetLunarPhase(), in DrainMotive: full moon halves the drain and
        /// new moon raises it by half.
        /// </summary>
        [Tunable, TunableComment("Multiplier to spell motive drain based on phase of the moon, in this order: FullMoon, WaxingCrescent, FirstQuarter, WaxingGibbous, NewMoon, WaningGibbous, ThirdQuarter, WaningCrescent")]
        private static float[] kMoonPhaseMotiveDrainMultiplier = new float[8] { .5f, 1, 1, 1, 1.5f, 1, 1, 1 };
        
        [Tunable, TunableComment("Motive Curses, and Motive Charm epic fails, set the motive to this amount")]
        internal static float kMotiveCurseLevel = -90;
        /// <summary>
        /// Applied in DrainMotive after the wand and moon multipliers.
        /// </summary>
        [Tunable, TunableComment("Motive drain is multiplied by this amount if the caster has the Animal Familiar buff")]
        private static float kFamiliarMotiveMultiplier = 0.5f;
        [Tunable, TunableComment("Spellcasting skill gain is increased by this amount if the caster has the Animal Familiar buff (0.5 = 50% faster skill gain, 1.0 = double speed)")]
        public static float kFamiliarSkillBonus = 1;
        
        [Tunable, TunableComment("How long the lot vfx last after casting Restoration Ritual, in Sim minutes")]
        public static float kRestorationVfxDuration = 10;
        
        [Tunable, TunableComment("List of transform buffs that can be removed by SunlightCharm")]
        public static BuffNames[] kCurableBuffs = new BuffNames[7] { buffNames.ToadSim, buffNames.TragicClown, buffNames.InnerBeauty, buffNames.PermaZombie, buffNames.Zombie, buffNames.FeelingBlue, buffNames.FeelingBlueish };

        [Tunable, TunableComment("List of Ingredients that satisfy the Cast Conversion Ritual on a Plant wish")]
        public static string[] kPlantIngredients = new string[] { 
            "Lettuce", "Tomato", "Onion", "Bell Pepper", "Garlic", 
            "Potato", "Apple", "Lime", "Flame Fruit", "Grapes",
            "Watermelon", "Lifefruit", "Grapes Char", "Grapes Mer", "Grapes Blanc",
            "Grapes Blue", "Grapes Cab", "Grapes Pin", "Pomegranate", "Plum",
            "Pomelo", "Cherries", "VampireFruit", "Carrot", "Banana", 
            "Truffles", "White Caps", "Porcinis", "Glow Orbs", "Spotlight Mushrooms", 
            "Red Toadstools", "Mycenas", "Ghost Chili", "Mandrake", "Red Valerian", "Wolfsbane", "Death Flower" };

        /// <summary>
        /// Subclass-supplied starting point for SuccessChance before the skill, spell level, buff,
        /// trait and moon terms.
        /// </summary>
        public abstract float BaseSuccessChance
        {
            get;
        }
        /// <summary>
        /// Subclass-supplied starting point for EpicFailChance.
        /// </summary>
        public abstract float BaseEpicFailChance
        {
            get;
        }
        /// <summary>
        /// Subclass-supplied factor applied first in DrainMotive.
        /// </summary>
        public abstract float MotiveDrainMultiplier
        {
            get;

        }
        /// <summary>
        /// Name of the effect PrepareForUse creates and parents to the wand; it is not read for
        /// MagicHands.
        /// </summary>
        public abstract string GlowVfxName
        {
            get;
        }
        #endregion Methods

        #region IPlaceableObject implementation
        public void PostPlacedBehavior(Sim actor)
        {
        }
        /// <summary>
        /// Plain stored flags for the placement system; the wand adds no logic to them.
        /// </summary>
        public bool BeingPlaced
        {
            get
            {
                return mBeingPlaced;
            }
            set
            {
                mBeingPlaced = value;
            }
        }
        public bool Placed
        {
            get
            {
                return mPlaced;
            }
            set
            {
                mPlaced = value;
            }
        }
        public bool CanBeStowedInWorld
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Virtual so subclasses can refuse inventory storage.
        /// </summary>
        public virtual bool CanBePutInInventory
        {
            get
            {
                return true;
            }
        }
        public bool CanBePlacedOnOtherResidentialLots
        {
            get
            {
                return true;
            }
        }
        #endregion IPlaceableObject implementation

        #region ICarryable implementation
        public float CarryRouteToObjectRadius
        {
            get { return kRouteRadiusToPickUp; } 
        }
        public string CarryModelName
        {
            get { return "wand"; }
        }
        public SurfaceHeight SwipeHeight
        {
            get { return SurfaceHeight.Middle; }
        }
        #endregion ICarryable implementation

        #region MagicWand methods
        /// <summary>
        /// Scans the sim's inventory for a wand whose type matches exactly; a null sim or no match
        /// gives false. A wand held during a cast has been taken out of the inventory by
        /// PrepareForUse and so is not found.
        /// </summary>
        public static bool SimsHasAMagicWandOfType(Sim sim, WandType type)
        {
            if (sim != null)
            {
                List<MagicWand> wands = sim.Inventory.FindAll<MagicWand>(false);
                foreach (MagicWand wand in wands)
                {
                    if (wand.mWandType == type)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns 0 outright under DepletedMagic; otherwise sums the wand base, plus the skill
        /// bonus, minus the spell-level penalty, minus the DangerouslyLowOnMagic penalty, minus the
        /// skeptic bump, plus the moon modifier. Example with base 70, skill 4, Toadify (level 4 by
        /// default): 70 + 8 - 8 = 70; dangerously low gives 50; full moon makes it 50.2. The result
        /// is not clamped.
        /// </summary>
        public virtual float SuccessChance(Sim actor, SpellType typeOfSpell, int spellcastingLevel)
        {
            if (actor.BuffManager.HasElement(buffNames.DepletedMagic))
            {
                return 0;
            }
            else
            {
                return BaseSuccessChance
                    + spellcastingLevel * kSkillLevelSuccessRateMultiplier
                    - kSpellLevels[(int)typeOfSpell] * kSpellLevelSuccessRateMultiplier
                    - (actor.BuffManager.HasElement(buffNames.DangerouslyLowOnMagic) ? kDangerouslyLowExtraSpellFailChance : 0)
                    - (actor.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.SupernaturalSkeptic) ? Sims3.Gameplay.TuningValues.TraitTuning.SupernaturalSkepticTraitWandFailBump : 0)
                    + kMoonPhaseSuccessRateModifier[World.GetLunarPhase()];
            }
        }
        /// <summary>
        /// Same formula as the SpellType overload but takes the spell level directly, so callers
        /// can pass a level without an entry in kSpellLevels.
        /// </summary>
        public virtual float SuccessChance(Sim actor, int spellLevel, int spellcastingLevel)
        {
            if (actor.BuffManager.HasElement(buffNames.DepletedMagic))
            {
                return 0;
            }
            else
            {
                return BaseSuccessChance
                    + spellcastingLevel * kSkillLevelSuccessRateMultiplier
                    - spellLevel * kSpellLevelSuccessRateMultiplier
                    - (actor.BuffManager.HasElement(buffNames.DangerouslyLowOnMagic) ? kDangerouslyLowExtraSpellFailChance : 0)
                    - (actor.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.SupernaturalSkeptic) ? Sims3.Gameplay.TuningValues.TraitTuning.SupernaturalSkepticTraitWandFailBump : 0)
                    + kMoonPhaseSuccessRateModifier[World.GetLunarPhase()];
            }
        }
        /// <summary>
        /// Sums the wand's base, kDepletedExtraEpicFailChance under DepletedMagic, and the skeptic
        /// trait bump; unlike SuccessChance it has no skill, spell or moon term. Example: base 5
        /// with DepletedMagic and no skeptic trait gives 25.
        /// </summary>
        public float EpicFailChance(Sim actor)
        {
            return BaseEpicFailChance + (actor.BuffManager.HasElement(buffNames.DepletedMagic) ? kDepletedExtraEpicFailChance : 0) + (actor.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.SupernaturalSkeptic) ? Sims3.Gameplay.TuningValues.TraitTuning.SupernaturalSkepticTraitWandEpicFailBump : 0);
        }
        /// <summary>
        /// Same lookup SuccessChance uses; an enum value past the array's end throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static int GetSpellLevel(SpellType spell)
        {
            return kSpellLevels[(int)spell];
        }

        /// <summary>
        /// Installed as ItemComp's CanAddToInventoryDelegate in OnStartup; refuses storage while
        /// any actor is on the use list, which PrepareForUse joins and FinishUsing leaves before
        /// re-adding the wand.
        /// </summary>
        public virtual bool CanAddToInventory(Inventory inventory)
        {
            return (ActorsUsingMe.Count == 0);
        }

        public override bool HandToolAllowUserPickup()
        {
            return true;
        }

        /// <summary>
        /// Gets the wand for the actor to use when performing magic. Null if the actor doesn't have a MagicWand.
        /// </summary>
        /// <param name="actor">The actor who is performing magic.</param>
        public static MagicWand GetWandToUse(Sim actor, SpellcastingSkill spellcasting)
        {
            // The favorite is used only when the caster lacks WitchMagicHands, has the skill, has
            // set a favorite and still carries it; otherwise the inventory is searched.
            if (!actor.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.WitchMagicHands) && spellcasting != null && spellcasting.FavoriteWand != null && actor.Inventory.Contains(spellcasting.FavoriteWand))
            {
                return spellcasting.FavoriteWand;
            }

            // Keeps the wand with the strictly highest Cost, so among equal costs the first one
            // found wins; with no MagicWand in the inventory the result is null.
            List<MagicWand> wands = actor.Inventory.FindAll<MagicWand>(false);
            if(wands.Count < 1)
            {
                return null;
            }
            else
            {
                MagicWand wandToUse = wands[0];
                foreach(MagicWand wand in wands)
                {
                    if(wand.Cost > wandToUse.Cost)
                    {
                        wandToUse = wand;
                    }
                }
                return wandToUse;
            }
        }

        public void DrainMotive(Sim caster, CommodityKind motiveToDrain, float baseDrainAmount)
        {
            // Example: base 10, wand multiplier 1 and new moon 1.5 give 15; with AnimalFamiliar it
            // becomes 7.5, and the motive falls by 7.5.
            float drainAmount = baseDrainAmount * MotiveDrainMultiplier
                * kMoonPhaseMotiveDrainMultiplier[World.GetLunarPhase()];

            if (caster.BuffManager.HasElement(buffNames.AnimalFamiliar))
            {
                drainAmount *= kFamiliarMotiveMultiplier;
            }

            // Negated because ChangeValue adds; the HUD magic bar flashes after every drain.
            caster.Motives.ChangeValue(motiveToDrain, -drainAmount);
            ((HudModel)Responder.Instance.HudModel).FlashMagicMotiveBar();
        }

        /// <summary>
        /// Must be paired with FinishUsing, which reverses each step here.
        /// </summary>
        public void PrepareForUse(Sim user)
        {
            // Switches to in-hand geometry, joins the use list so CanAddToInventory refuses the
            // wand, and pulls it out of the inventory.
            SetGeometryState("pillowOff");
            AddToUseList(user);
            user.Inventory.RemoveByForce(this);

            // Marks a witch as casting so HasWand still reports true while the wand is out of the
            // inventory.
            OccultWitch witch = user.OccultManager.GetOccultType(OccultTypes.Witch) as OccultWitch;
            if (witch != null)
            {
                witch.IsCastingSpell = true;
            }

            // MagicHands gets no glow, so mGlowEffect stays null for it and FinishUsing skips the
            // stop.
            if (!(this is MagicHands))
            {
                mGlowEffect = SimIFace.VisualEffect.Create(GlowVfxName);
                // The effect is parented to the wand at a fixed slot hash.
                mGlowEffect.ParentTo(this, (Slot)0x315EB52C);
                mGlowEffect.Start();
            }
        }

        /// <summary>
        /// Reverses PrepareForUse: stops the glow, detaches the wand and moves it out of the world,
        /// restores resting geometry, leaves the use list, clears the witch's casting flag, and
        /// puts the wand back in the inventory.
        /// </summary>
        public void FinishUsing(Sim user)
        {
            if (mGlowEffect != null)
            {
                mGlowEffect.Stop();
                mGlowEffect.Dispose();
                mGlowEffect = null;
            }
            UnParent();
            SetPosition(Vector3.OutOfWorld);
            SetGeometryState("pillowOn");
            RemoveFromUseList(user);
            OccultWitch witch = user.OccultManager.GetOccultType(OccultTypes.Witch) as OccultWitch;
            if (witch != null)
            {
                witch.IsCastingSpell = false;
            }
            // ForceAdd comes last, after RemoveFromUseList has run.
            user.Inventory.ForceAdd(this);
        }

        /// <summary>
        /// Non-witches always get false. A witch mid-cast gets true without an inventory check,
        /// since PrepareForUse has taken the wand out; otherwise true only if any wand is in the
        /// inventory.
        /// </summary>
        public static bool HasWand(Sim user)
        {
            OccultWitch witch = user.OccultManager.GetOccultType(OccultTypes.Witch) as OccultWitch;
            if(witch == null)
            {
                return false;
            }
            if (!witch.IsCastingSpell)
            {
                List<MagicWand> wands = user.Inventory.FindAll<MagicWand>(false);
                if (wands.Count < 1)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion MagicWand methods

        #region SetAsFavoriteWand
        /// <summary>
        /// Inventory-only interaction that records the target as the actor's favorite wand, which
        /// GetWandToUse prefers.
        /// </summary>
        private sealed class SetAsFavoriteWand : ImmediateInteraction<Sim, MagicWand>
        {
            protected override bool RunFromInventory()
            {
                return Run();
            }

            protected override bool Run()
            {
                // Adds the skill before fetching it, so a skill object exists to store the
                // favorite on.
                Actor.SkillManager.AddElement(SkillNames.Spellcasting);
                SpellcastingSkill spellcasting = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
                spellcasting.FavoriteWand = Target;

                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : ImmediateInteractionDefinition<Sim, MagicWand, SetAsFavoriteWand>, IOverridesVisualType, IHasTraitIcon
            {
                /// <summary>
                /// Offered only while the wand sits in an inventory; the actor is not checked.
                /// </summary>
                protected override bool Test(Sim a, MagicWand target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.InInventory)
                    {
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Shown with the trait-style look, using the icon from GetTraitIcon.
                /// </summary>
                public InteractionVisualTypes GetVisualType 
                {
                    get { return InteractionVisualTypes.Trait; }
                }
                public ResourceKey GetTraitIcon(Sim actor, GameObject target) 
                { 
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)); 
                }
            }
        }
        #endregion SetAsFavoriteWand

        #region Practice Spellcasting
        public partial class PracticeSpellCasting : Interaction<Sim, Sim>, IPersistPostLoad, IPerformForTipsInteraction /* This interaction will only be run on sims */
        { 
            #region Members
            /// <summary>
            /// Invisible one-person jig the Sim routes to and performs from; destroyed in Cleanup.
            /// </summary>
            SocialJigOnePerson mJig;
            /// <summary>
            /// Tip jar placed only when casting for tips; destroyed in Cleanup.
            /// </summary>
            IGameObject mTipJar;
            ReactionBroadcaster mWatchBroadcaster;
            /// <summary>
            /// Total reported in the tips notification after the performance.
            /// </summary>
            int mTotalTipsReceived = 0;
            VisualEffect mRandomEffect;
            MagicWand mWand;
            /// <summary>
            /// Ticks when the practice loop started; LoopDel measures elapsed minutes from it.
            /// </summary>
            long mStartTime;
            #endregion Members


            #region IPersperformForTipsInteraction implementation
            /// <summary>
            /// Listeners told when the performance ends; Run waits for them to unsubscribe.
            /// </summary>
            private PerformanceFinished mPerformanceFinished;
            /// <summary>
            /// True only from tip setup until the practice loop ends.
            /// </summary>
            private bool mIsPerforming;
            public bool Performing
            {
                get
                {
                    return mIsPerforming;
                }
            }
            public event PerformanceFinished PerformanceFinishedEvent
            {
                // Synchronized accessors combine and remove delegates on the single backing field.
                [MethodImpl(MethodImplOptions.Synchronized)]
                add
                {
                    mPerformanceFinished = (PerformanceFinished)Delegate.Combine(mPerformanceFinished, value);
                }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove
                {
                    mPerformanceFinished = (PerformanceFinished)Delegate.Remove(mPerformanceFinished, value);
                }
            }
            /// <summary>
            /// The performer level is the actor's Spellcasting skill level.
            /// </summary>
            public int PerformerLevel
            {
                get
                {
                    return Actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting);
                }
            }
            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("w_cast_spell", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Large);
            }
            #endregion IPersperformForTipsInteraction implementation



            #region Interaction Methods
            /// <summary>
            /// Called on each loop iteration: sends the tips or practice event, cancels once
            /// DepletedMagic appears, and finishes after kDefaultPracticeTime minutes. Example:
            /// with the default 60, an iteration 60 or more sim minutes after mStartTime adds
            /// Finished.
            /// </summary>
            public void LoopDel(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (IsCastingForTips())
                {
                    EventTracker.SendEvent(EventTypeId.kPracticedSpellcastingForTips, Actor);
                }
                else
                {
                    EventTracker.SendEvent(EventTypeId.kPracticedSpellcasting, Actor);
                }

                if (Actor.BuffManager.HasElement(buffNames.DepletedMagic))
                {
                    Actor.AddExitReason(ExitReason.CanceledByScript);
                }

                float daTime = SimClock.ConvertFromTicks(SimClock.CurrentTicks - mStartTime, TimeUnit.Minutes);
                if (daTime >= kDefaultPracticeTime)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Order matters: wand prepared, jig placed, Sim routed, optional tip setup, then the
            /// animation loop. Early returns leave Cleanup to destroy the jig and return the
            /// prepared wand through FinishUsing.
            /// </summary>
            protected override bool Run()
            {
                // Adds the skill before fetching it so GetWandToUse gets a skill object for the
                // favorite-wand check.
                Actor.SkillManager.AddElement(SkillNames.Spellcasting);
                SpellcastingSkill skill = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as SpellcastingSkill;
                mWand = GetWandToUse(Actor, skill);
                // With no wand nothing was prepared, so Cleanup has no wand to return.
                if (mWand == null)
                {
                    return false;
                }

                mWand.PrepareForUse(Actor);

                mJig = GlobalFunctions.CreateObjectOutOfWorld("practiceSpell_jig", ProductVersion.EP7) as SocialJigOnePerson;
                if (mJig == null)
                {
                    return false;
                }
                // Only one participant; the second slot is null.
                mJig.RegisterParticipants(Actor, null);

                bool foundGoodLocation = false;
                Vector3 jigLocation = Actor.Position;
                Vector3 jigForward = Actor.ForwardVector;
                // First tries a spot near the Sim's current position and facing.
                foundGoodLocation = GlobalFunctions.FindGoodLocationNearby(mJig, ref jigLocation, ref jigForward);

                World.FindGoodLocationParams sParams;
                // Fallback search from the Sim's position that also accepts slopes and stair top
                // and bottom tiles.
                if (!foundGoodLocation)
                {
                    sParams = new World.FindGoodLocationParams(Actor.Position);
                    sParams.BooleanConstraints = FindGoodLocationBooleans.AllowOnSlopes
                        | FindGoodLocationBooleans.AllowOnStairTopAndBottomTiles;
                    foundGoodLocation = GlobalFunctions.FindGoodLocation(mJig, sParams, out jigLocation, out jigForward);
                }

                if (foundGoodLocation)
                {
                    mJig.SetPosition(jigLocation);
                    mJig.SetForward(jigForward);
                    // Opacity 0 keeps the jig invisible while it is in the world.
                    mJig.SetOpacity(0, 0);
                    mJig.AddToWorld();
                    Route jigRoute = Actor.CreateRoute();
                    // Ignores the jig itself so it does not block the route to its own slot.
                    jigRoute.AddObjectToIgnoreForRoute(mJig.ObjectId);
                    RoutePlanResult jigRouteStatus = jigRoute.PlanToSlot(mJig, SocialJigOnePerson.RoutingSlots.SimA);
                    if (!jigRouteStatus.Succeeded())
                    {
                        Actor.RouteTurnToFace(mJig.Position);
                        Actor.PlayRouteFailure();
                        return false;
                    }
                    // A failed route sets foundGoodLocation false, which ends Run below.
                    foundGoodLocation = Actor.DoRoute(jigRoute);
                }

                if (!foundGoodLocation)
                {
                    return false;
                }

                // Tip setup runs before StandardEntry: the tip jar, the watch and tip interactions
                // on the actor, and a broadcaster tied to WatchTippablePerformance.
                if (IsCastingForTips())
                {
                    PlaceTipsContainer(Actor);
                    AddWhilePlayingInteractions();
                    mWatchBroadcaster = new ReactionBroadcaster(Actor, kSpellcastingBroadcasterParams, Sim.WatchTippablePerformance.Singleton);
                    mIsPerforming = true;
                }

                StandardEntry();
                BeginCommodityUpdates();
                // Taken right before the state machine, so LoopDel counts only practice time, not
                // routing.
                mStartTime = SimClock.CurrentTicks;
                EnterStateMachine("PracticeSpellcasting", "Enter", "x");
                // Expert animations start at kExpertLevel; with the default 5, level 5 and up
                // count as skilled.
                SetParameter("isSkilled", skill.SkillLevel >= kExpertLevel);
                SetParameter("isPracticing", true);
                // MagicHands plays the no-wand animation variant.
                if (mWand is MagicHands)
                {
                    SetParameter("noWand", true);
                }
                else
                {
                    SetParameter("noWand", false);
                }
                SetActor("wand", mWand);
                // Script event 101 from the animation triggers ShowCastVfx.
                AddPersistentScriptEventHandler(101, ShowCastVfx);
                AnimateSim("Practice");
                // Runs until LoopDel or something else adds an exit reason; the result is passed
                // to EndCommodityUpdates.
                bool success = DoLoop(ExitReason.Default, LoopDel, mCurrentStateMachine);
                // Cleared before the exit animation so the performance no longer counts as
                // running.
                mIsPerforming = false;
                AnimateSim("Exit");
                EndCommodityUpdates(success);

                if (IsCastingForTips())
                {
                    // The performance counts as completed unless the actor exited for
                    // HigherPriorityNext or BuffFailureState; listeners receive that flag.
                    bool caughtPerforming = !Actor.HasExitReason(ExitReason.HigherPriorityNext | ExitReason.BuffFailureState);
                    if (mPerformanceFinished != null)
                    {
                        mPerformanceFinished(caughtPerforming);
                    }
                    if(caughtPerforming)
                    {
                        // Waits up to kLongestTimeMinutesPerformerWaitsForTips sim minutes,
                        // polling, until every listener has removed itself.
                        float giveUpWaitTime = SimClock.ElapsedTime(TimeUnit.Minutes) + kLongestTimeMinutesPerformerWaitsForTips;
                        while (mPerformanceFinished != null && SimClock.ElapsedTime(TimeUnit.Minutes) < giveUpWaitTime)
                        {
                            Simulator.Sleep(30);
                        }
                    }

                    // The notification and incremental event fire only when at least one tip came
                    // in, and the event carries the total.
                    if (mTotalTipsReceived > 0)
                    {
                        string text = Localization.LocalizeString(Actor.IsFemale, "Gameplay/PerformanceCareers:TipsEarnedTNS", new object[]
						{
							Actor.Name,
							mTotalTipsReceived
						});
                        Actor.ShowTNSIfSelectable(text, NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
                        EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kGotTipsFromSpellcasting, Actor, null, (float)mTotalTipsReceived));
                    }
                }

                StandardExit();
                return success;
            }
            /// <summary>
            /// Releases what Run may have created, each guarded for null so it works after an early
            /// return; the wand goes back through FinishUsing just before base cleanup.
            /// </summary>
            public override void Cleanup()
            {
                if (mTipJar != null)
                {
                    mTipJar.Destroy();
                    mTipJar = null;
                }
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
                if (mRandomEffect != null)
                {
                    mRandomEffect.Stop();
                    mRandomEffect.Dispose();
                    mRandomEffect = null;
                }
                if (mWatchBroadcaster != null)
                {
                    mWatchBroadcaster.Dispose();
                    mWatchBroadcaster = null;
                }
                // Removes the tipping and watching interactions by type from Target.
                Target.RemoveInteractionByType(Sim.GiveTipToPlayer.Singleton);
                Target.RemoveInteractionByType(Sim.WatchTippablePerformance.Singleton);
                if (mWand != null)
                {
                    mWand.FinishUsing(Actor);
                }
                base.Cleanup();
            }
            void AddWhilePlayingInteractions()
            {
                Actor.AddInteraction(Sim.WatchTippablePerformance.Singleton);
                Actor.AddInteraction(Sim.GiveTipToPlayer.Singleton);
            }
            /// <summary>
            /// True only when the running definition is this class's Definition with CastingForTips
            /// set; any other definition gives false.
            /// </summary>
            bool IsCastingForTips()
            {
                Definition castingDef = InteractionDefinition as Definition;
                if (castingDef != null)
                {
                    return castingDef.CastingForTips;
                }
                return false;
            }
            /// <summary>
            /// Needs mJig already placed, since the jar goes at a slot on the jig.
            /// </summary>
            void PlaceTipsContainer(Sim actor)
            {
                Vector3 position = mJig.GetPositionOfSlot((Slot)0xAED8F766u);
                Vector3 forward = Actor.ForwardVector;
                // Snapped to the floor so the jar rests on the ground, facing along the actor's
                // forward vector.
                position = World.SnapToFloor(position);
                mTipJar = GlobalFunctions.CreateObject("tipJar", position, 1, forward);
                // If creation fails no jar is placed and the performance goes on without one.
                if (mTipJar == null)
                {
                    return;
                }
                // Starts invisible and fades in once added to the world.
                mTipJar.SetOpacity(0, 0);
                mTipJar.AddToWorld();
                mTipJar.FadeIn();
            }
            #endregion
        }
        #endregion
    }
}
