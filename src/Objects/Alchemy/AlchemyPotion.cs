/*
 * Implements a potion object whose look, tooltip, price, stacking and drink effects all come from
 * an AlchemyRecipe found by a string key, along with the interactions Sims use on it. CreatePotion
 * passes the recipe key, mixed-drink flag, creator id and hide flag as init parameters. OnCreation
 * copies them, InitAlchemyCommon resolves the recipe, and OnStartup registers interactions and
 * applies the model, states and idle effect. ImportContent runs the same resolve-then-apply path
 * from exported properties, and OnLoad schedules deletion when the key no longer resolves. The
 * drinking and throwing interactions share one sequence: animate, call the recipe's consumption
 * callback, call DoDrinkBehavior, send events and notifications, then destroy the potion.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Hud;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ObjectComponents;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Objects.Alchemy
{
    /// <summary>
    /// Besides being a game object, the class provides inventory interactions, data validation
    /// (IsDataValid, GetObjectToDeleteOnInvalidData), placement flags and a carry radius. Most
    /// recipe-dependent members read mAlchemyRecipe directly, so they expect InitAlchemyCommon to
    /// have resolved it first.
    /// </summary>
    public class AlchemyPotion : GameObject, IHasObjectInventoryInteractions, IAlchemyObject, IDataDrivenObject, IPlaceableObject, IHasRouteRadius
    {
        #region Constants and Variables

        // Product Version of the required data to make this object look right
        public const ProductVersion kRequiredAnimationVersion = ProductVersion.BaseGame;

        // Resource Keys of properties for AlchemyPotions
        private const uint kAlchemyRecipeKey = 546955593;
        /// <summary>
        /// Property ids under which ExportContent writes, and ImportContent reads, the recipe key,
        /// mixed-drink flag, creator id and potion age; a value only round-trips when both sides
        /// use the same id.
        /// </summary>
        private const uint kIsMixedDrink = 85508740;
        private const uint kCreatorSimId = 4096595075;
        private const uint kTicksSinceCreation = 2942315290;

        /// <summary>
        /// Prefix for both LocalizeString helpers. Each appends a colon and the entry name, so
        /// "DrinkPotion" becomes "Gameplay/Objects/Alchemy/Potion:DrinkPotion".
        /// </summary>
        private static readonly string sLocalizationKey = "Gameplay/Objects/Alchemy/Potion";

        /// <summary>
        /// Resolved recipe, set by InitAlchemyCommon from mAlchemyRecipeKey. The tooltip, price,
        /// thumbnail, visuals and every interaction read it, so it must be assigned before any of
        /// them run.
        /// </summary>
        private AlchemyRecipe mAlchemyRecipe;

        /// <summary>
        /// True for a mysterious drink made by MixAlchemyPotionIntoDrink. Such a potion keeps its
        /// source recipe but takes its look from the tunable drink model, never stacks, and among
        /// the interactions defined here only DrinkMysteriousDrink accepts it.
        /// </summary>
        public bool mIsMixedDrink;
        /// <summary>
        /// Description id of the Sim who made the potion, or 0 for none. CreatorSim looks it up,
        /// SoldFor credits that Sim's Spellcraft, DoDrinkBehavior falls back to it for self-use
        /// events, and DrinkMysteriousDrink uses it to recognise the maker.
        /// </summary>
        public ulong mCreatorSimId;
        /// <summary>
        /// Set to the clock time in OnCreation when init parameters exist, and rebuilt from the
        /// exported age in ImportContent; DrinkMysteriousDrink measures elapsed minutes from it.
        /// </summary>
        public DateAndTime mCreationTime;

        // Visual effect for the potion
        private VisualEffect mIdleVFX = null;
        /// <summary>
        /// When true, StartVfx returns right after clearing any current effect, so no idle effect
        /// shows. MixAlchemyPotionIntoDrink raises it around inventory moves. It is not exported,
        /// so an imported potion starts with it false.
        /// </summary>
        public bool mHideIdleVFX = false;

        [Tunable]
        private static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();

        // Product Version that is required to create the mysterious drink medator instance
        [Tunable, TunableComment("Product Version for the Medator Instance used to create the the mysterious drink during the MixAlchemyPotionIntoDrink interaction")]
        private static ProductVersion kMysteriousDrinkMedatorProductVersion = ProductVersion.BaseGame;

        // The name of the medator instance used to create the mysterious drink
        [Tunable, TunableComment("Medator Instance Name used to create the mysterious drink during the MixAlchemyPotionIntoDrink interaction")]
        private static string kMysteriousDrinkMedatorInstanceName = "AlchemyPotionMysteriousDrink";

        // Product Version that is required to use the mysterious drink model in this package
        [Tunable, TunableComment("Product Version for the Model used to create the the mysterious drink during the MixAlchemyPotionIntoDrink interaction")]
        private static ProductVersion kMysteriousDrinkModelProductVersion = ProductVersion.BaseGame;

        // The name of the model in the medator instance that represents the mysterious drink
        [Tunable, TunableComment("Model Name for the newly created mysterious drink from the MixAlchemyPotionIntoDrink interaction. Overrides the Object File in the Mysterious Drink Medator Instance")]
        private static string kMysteriousDrinkModelName = "glassBar";

        // The name of the geometry state in the medator instance that represents the mysterious drink
        [Tunable, TunableComment("Geometry State for the newly created mysterious drink from the MixAlchemyPotionIntoDrink interaction")]
        private static string kMysteriousDrinkGeometryStateName = "drinkNoPick";

        // The name of the material state in the medator instance that represents the mysterious drink
        [Tunable, TunableComment("Material State for the newly created mysterious drink from the MixAlchemyPotionIntoDrink interaction")]

        private static string kMysteriousDrinkMaterialStateName = "drinkClear";

        /// <summary>
        /// Read only by DoDrinkBehavior: when the recipe key is CurePotion and the target has any
        /// of these buffs, a kMysticHealer event is sent after the effects. The effect itself
        /// always comes from the recipe.
        /// </summary>
        [Tunable, TunableComment("List of transform buffs that needs to be checked when using Cure Potion. It is just a list of names and will not affect how the potion works.")]
        public static BuffNames[] kCurableBuffs = new BuffNames[] { BuffNames.ToadSim, BuffNames.PermaZombie, BuffNames.Zombie };

        /// <summary>
        /// Same role for the MinorCurePotion key: having any of these buffs when drinking marks the
        /// target as curable for the kMysticHealer event.
        /// </summary>
        [Tunable, TunableComment("List of transform buffs that needs to be checked when using Minor Cure Potion. It is just a list of names and will not affect how the potion works.")]
        public static BuffNames[] kCurableBuffsMinor = new BuffNames[] { BuffNames.ToadSim, BuffNames.PermaZombie, BuffNames.Zombie };
        #endregion

        #region Methods
        /// <summary>
        /// Chooses the gendered form from the actor and falls back to the non-female form when
        /// actor is null. The full key is the prefix plus ":" plus name.
        /// </summary>
        public static string LocalizeString(Sim actor, string name, params object[] parameters)
        {
            return Localization.LocalizeString((actor != null) && actor.IsFemale, sLocalizationKey + ":" + name, parameters);
        }
        /// <summary>
        /// Ungendered variant. ThrowAtSim passes Sims here as format parameters rather than as the
        /// source of gender.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Raw key as stored and exported; it keeps its value even when the recipe lookup failed.
        /// StacksWith, GetPotionOfTypeFromInventory, gifting and the alchemy events all compare or
        /// send this key.
        /// </summary>
        public string RecipeKey { get { return mAlchemyRecipeKey; } }

        /// <summary>
        /// False when no recipe was resolved or the recipe reports itself invalid; interaction
        /// tests check this before reading any recipe data.
        /// </summary>
        public bool IsValid { get { return mAlchemyRecipe != null && mAlchemyRecipe.IsValid; } }

        /// <summary>
        /// Exposes the resolved recipe, which is null until InitAlchemyCommon finds one;
        /// ThrowAtSim.CanUseOnPreSelectedTargetSim reads it only after checking IsValid.
        /// </summary>
        public AlchemyRecipe TheAlchemyRecipe { get { return mAlchemyRecipe; } }

        /// <summary>
        /// IsValid is checked first, so the recipe helper is only asked about a resolved, valid
        /// recipe.
        /// </summary>
        public bool IsCuriousDew { get { return (IsValid && AlchemyRecipe.IsCuriousDewRecipe(mAlchemyRecipe)); } }
        #endregion

        #region Visual Effects
        /// <summary>
        /// Start the idle vfx of the potion unless it is hidden
        /// </summary>
        public void StartVfx()
        {
            // Any existing effect is disposed first, so repeated calls never leave two idle
            // effects attached to the potion.
            if (mIdleVFX != null)
            {
                mIdleVFX.Dispose();
                mIdleVFX = null;
            }

            // The hide check comes after the cleanup above, so setting mHideIdleVFX and then
            // calling StartVfx turns a visible effect off.
            if (mHideIdleVFX)
                return;

            // Invalid potions get no effect, because the effect name comes from the recipe.
            if (IsValid)
            {
                // Mixed drinks use one fixed effect name, so every mysterious drink shows the same
                // effect whatever potion was mixed into it.
                if (mIsMixedDrink)
                    mIdleVFX = VisualEffect.Create("ep7PotionDrinkMix_main");
                else
                    mIdleVFX = VisualEffect.Create(mAlchemyRecipe.IdleVFXName);

                // If Create returns null, the potion is simply left without an idle effect.
                if (mIdleVFX != null)
                {
                    // Parented to the potion's first effect joint, so the effect follows the
                    // object wherever it is placed.
                    mIdleVFX.ParentTo(this, Slot.FXJoint_0);
                    mIdleVFX.Start(VisualEffect.TransitionType.SoftTransition);
                }
            }
        }
        /// <summary>
        /// Turn the vfx off at the appropriate time
        /// </summary>
        public void StopVfx()
        {
            // Soft-stops, disposes and clears the field, so a later StartVfx builds a fresh
            // effect; with no effect present this does nothing.
            if (mIdleVFX != null)
            {
                mIdleVFX.Stop(VisualEffect.TransitionType.SoftTransition);
                mIdleVFX.Dispose();
                mIdleVFX = null;
            }
        }
        #endregion

        #region PotionItemComponent
        /// <summary>
        /// Inventory component that ties the idle effect to inventory membership: entering any
        /// inventory stops the effect, and leaving one restarts it unless the removal comes from
        /// disposal.
        /// </summary>
        public class PotionItemComponent : ItemComponent
        {
            #region Constructors
            public PotionItemComponent()
            {
            }
            public PotionItemComponent(GameObject o, List<Type> ValidInventories)
                : base(o, ValidInventories)
            {
            }
            #endregion

            #region Methods
            /// <summary>
            /// Base handling runs first, then the effect is stopped, so potions held in an
            /// inventory carry no effect.
            /// </summary>
            protected override void OnAddToInventory(Inventory inventory)
            {
                base.OnAddToInventory(inventory);
                AlchemyPotion potion = Owner as AlchemyPotion;
                if (potion != null)
                    potion.StopVfx();
            }
            public override void OnRemoveFromInventory(Inventory inventory, bool bFromDispose)
            {
                // A removal caused by disposal starts nothing, since the object is going away and
                // Dispose stops its effect anyway.
                if (!bFromDispose)
                {
                    AlchemyPotion potion = Owner as AlchemyPotion;
                    // Invalid potions stay dark. StartVfx also respects mHideIdleVFX, which
                    // MixAlchemyPotionIntoDrink sets before taking the potion out of an inventory.
                    if (potion != null && potion.IsValid)
                        potion.StartVfx();
                }
                // Here the base removal runs after the effect decision, the reverse of the order
                // in OnAddToInventory.
                base.OnRemoveFromInventory(inventory, bFromDispose);
            }
            #endregion
        }
        #endregion

        #region Overrides
        // List of inventories that objects can be put into as items
        protected virtual List<Type> GetValidInventories()
        {
            // Potions may sit in a Sim's inventory or a shared fridge inventory; subclasses can
            // override this list.
            return new List<Type>(new Type[] { typeof(Sim), typeof(SharedFridgeInventory) });
        }

        // Add an item component to the game object
        protected virtual void AddItemComponent()
        {
            // The list of valid inventory types is the constructor argument for the component;
            // without this component no inventory move would stop or restart the idle effect.
            AddComponent<PotionItemComponent>(new object[] { this.GetValidInventories() });
        }

        /// <summary>
        /// Mixed drinks show only the localized mysterious drink name, so the recipe stays hidden.
        /// Other potions show the recipe name and description on two lines.
        /// </summary>
        public override string ToTooltipString()
        {
            string tip = string.Empty;

            if (mIsMixedDrink)
            {
                tip = LocalizeString("MysteriousDrinkObjectName");
            }
            else
            {
                // set tooltip to Alchemy Recipe Name
                tip = mAlchemyRecipe.Name;

                // add alchemy recipe description
                tip += "\n" + mAlchemyRecipe.Description;
            }

            return tip;
        }

        /// <summary>
        /// Wraps ToTooltipString in a plain text tooltip; the mouse position, window and tooltip
        /// position are not used.
        /// </summary>
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            string description = ToTooltipString();

            return new SimpleTextTooltip(description);
        }

        /// <summary>
        /// Builds a three-line label (stack title, recipe description, count) only when the potion
        /// sits in an inventory stack; every other case returns the empty string.
        /// </summary>
        public override string GetLocalizedNameForInventoryStack()
        {
            string result = string.Empty;

            ItemComponent itemComp = ItemComp;
            if (itemComp != null)
            {
                Inventory inventory = itemComp.InventoryParent;
                if (inventory != null)
                {
                    uint stackId = inventory.GetStackNumber(this);
                    // A stack number of 0 is treated as not stacked, and the empty result is
                    // returned.
                    if (stackId != 0)
                    {
                        int stackCount = inventory.GetStackCount(stackId);
                        string name = string.Empty;
                        // The stack title uses the mysterious drink name for mixed drinks instead
                        // of the recipe name.
                        if (mIsMixedDrink)
                        {
                            name = LocalizeString("MysteriousDrinkObjectName");
                        }
                        else
                        {
                            name = mAlchemyRecipe.Name;
                        }

                        result = Localization.LocalizeString("Ui/Tooltip/HUD/InventoryPanel:Stack", new object[] { name });
                        // The description line always comes from the recipe, for mixed drinks as
                        // well.
                        result = result + "\n" + mAlchemyRecipe.Description;
                        // Example: three identical potions in one stack give the stack title, the
                        // description, and then the count line formatted with 3.
                        result = result + "\n" + Localization.LocalizeString("Ui/Tooltip/HUD/InventoryPanel:Count", new object[] { stackCount });
                    }
                }
            }

            return result;
        }
        #endregion

        public AlchemyPotion()
        { }

        /// <summary>
        /// Persistent identity of the potion. It is filled from init parameters or import, resolved
        /// by InitAlchemyCommon, exported, and compared for stacking.
        /// </summary>
        private string mAlchemyRecipeKey = string.Empty;
        /// <summary>
        /// Model, material and geometry-state names chosen by SetModelMaterialGeometryStates and
        /// reused by GetThumbnailKey for mixed drinks. An empty string means the matching setter is
        /// skipped.
        /// </summary>
        private string mModelName = string.Empty;
        private string mMaterialName = string.Empty;
        private string mGeometryState = string.Empty;
        /// <summary>
        /// Data version passed to SetModel and to the thumbnail model lookup; it comes from the
        /// tunable mixed-drink version or from the recipe.
        /// </summary>
        public ProductVersion mRequiredDataVersion = ProductVersion.BaseGame;

        /// <summary>
        /// Reads the parameters that CreatePotion handed to CreateObjectOutOfWorld. Without them
        /// the key stays empty, InitAlchemyCommon returns false and the potion stays invalid.
        /// </summary>
        public override void OnCreation()
        {
            AlchemyPotionParameters parameters = Simulator.GetObjectInitParameters(this.ObjectId) as AlchemyPotionParameters;
            if (parameters != null)
            {
                mAlchemyRecipeKey = parameters.mAlchemyRecipeKey;
                mIsMixedDrink = parameters.mIsMixedDrink;
                mCreatorSimId = parameters.mCreatorSimId;
                // Creation time is the current clock rather than a parameter, so
                // DrinkMysteriousDrink's forgetting period starts when the object is made.
                mCreationTime = SimClock.CurrentTime();
                mHideIdleVFX = parameters.mHideIdleVFX;
            }

            // The result is ignored here; OnStartup applies visuals later, and only if IsDataValid
            // holds.
            InitAlchemyCommon();
        }

        /// <summary>
        /// Looks mAlchemyRecipeKey up in AlchemyRecipe.NameToRecipeMap and reports whether a usable
        /// recipe was found. OnLoad deletes the object when this returns false, and ImportContent
        /// returns the value to its caller.
        /// </summary>
        private bool InitAlchemyCommon()
        {
            // An empty or null key cannot be looked up, so the potion stays without a recipe.
            if (string.IsNullOrEmpty(mAlchemyRecipeKey))
                return false;

            //Set the alchemy recipe
            AlchemyRecipe recipe = null;
            // A key that is missing from the map leaves mAlchemyRecipe untouched and reports
            // failure.
            if (!AlchemyRecipe.NameToRecipeMap.TryGetValue(mAlchemyRecipeKey, out recipe))
                return false;

            // The found recipe is stored before the validity check, so IsValid and IsDataValid
            // still see an invalid recipe and reject it.
            this.mAlchemyRecipe = recipe;

            if (recipe == null || !recipe.IsValid)
                return false;

            return true;
        }

        /// <summary>
        /// A saved potion whose key no longer resolves to a valid recipe is registered for deletion
        /// after the world has loaded.
        /// </summary>
        public override void OnLoad()
        {
            if (!InitAlchemyCommon())
            {
                RegisterForDeletePostWorldLoad(this);
            }
        }

        /// <summary>
        /// Registers the item component and all interactions on every potion. Each interaction's
        /// Test then filters by potion kind: for example, DrinkPotion accepts only PotionDrink
        /// recipes and DrinkMysteriousDrink only mixed drinks.
        /// </summary>
        public override void OnStartup()
        {
            // The item component is what stops and restarts the idle effect when the potion moves
            // in or out of an inventory.
            AddItemComponent();

            AddInteraction(DrinkMysteriousDrink.Singleton);
            AddInventoryInteraction(DrinkMysteriousDrink.Singleton);

            AddInteraction(DrinkPotion.Singleton);
            AddInventoryInteraction(DrinkPotion.Singleton);

            AddInteraction(ThrowAlchemyPotion.Singleton);
            AddInventoryInteraction(ThrowAlchemyPotion.Singleton);

            AddInteraction(ThrowAtSim.Singleton);
            AddInventoryInteraction(ThrowAtSim.Singleton);

            AddInteraction(MixAlchemyPotionIntoDrink.Singleton);
            AddInventoryInteraction(MixAlchemyPotionIntoDrink.Singleton);

            // Online gifting is offered only from the inventory.
            AddInventoryInteraction(SendGiftOnline.Singleton);

            // PutInInventory is offered on the potion in the world, while placing is offered from
            // the inventory through IPlaceableObject_Place.
            AddInteraction(PutInInventory.Singleton);
            AddInventoryInteraction(IPlaceableObject_Place.Singleton);

            // BlowDewBubble uses an EP11 jig, prop and effects, so it is only added when GameUtils
            // reports that version installed.
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                AddInteraction(BlowDewBubble.Singleton);
                AddInventoryInteraction(BlowDewBubble.Singleton);
            }

            PlaceableObjectUtil.OnStartup(this);

            // Skipped for invalid data, which lets SetModelMaterialGeometryStates read the recipe
            // without checks.
            if (IsDataValid())
                SetModelMaterialGeometryStates();
        }

        /// <summary>
        /// Same conditions as a successful InitAlchemyCommon without repeating the lookup: the key
        /// is present, the recipe was resolved, and the recipe is valid.
        /// </summary>
        public bool IsDataValid()
        {
            if (string.IsNullOrEmpty(mAlchemyRecipeKey))
                return false;

            if (mAlchemyRecipe == null)
                return false;

            if (!mAlchemyRecipe.IsValid)
                return false;

            return true;
        }

        /// <summary>
        /// For invalid data the potion itself is the object to remove.
        /// </summary>
        public GameObject GetObjectToDeleteOnInvalidData()
        {
            return this;
        }

        /// <summary>
        /// Fills mModelName, mGeometryState, mMaterialName and mRequiredDataVersion, applies each
        /// one that is non-empty, and then starts the idle effect for potions that are out in the
        /// world.
        /// </summary>
        private void SetModelMaterialGeometryStates()
        {
            // Mixed drinks take every visual setting from the tunables, so all of them look alike
            // whatever recipe they carry.
            if (mIsMixedDrink)
            {
                mModelName = kMysteriousDrinkModelName;
                mGeometryState = kMysteriousDrinkGeometryStateName;
                mMaterialName = kMysteriousDrinkMaterialStateName;
                mRequiredDataVersion = kMysteriousDrinkModelProductVersion;
            }
            else
            {
                mModelName = mAlchemyRecipe.ModelName;

                // Only the first geometry state of the recipe is used. With a null or empty array,
                // mGeometryState keeps its previous value, which is empty on a fresh object.
                if (mAlchemyRecipe.GeometryStates != null && mAlchemyRecipe.GeometryStates.Length > 0)
                    mGeometryState = mAlchemyRecipe.GeometryStates[0];

                mMaterialName = mAlchemyRecipe.MaterialName;

                mRequiredDataVersion = mAlchemyRecipe.RequiredDataVersion;
            }

            // Each setter runs only for a non-empty name, so a recipe without a material leaves
            // the model's material as it is.
            if (!string.IsNullOrEmpty(mModelName))
            {
                SetModel(mModelName, mRequiredDataVersion);
            }
            if (!string.IsNullOrEmpty(mGeometryState))
            {
                SetGeometryState(mGeometryState);
            }
            if (!string.IsNullOrEmpty(mMaterialName))
            {
                SetMaterial(mMaterialName);
            }

            // Potions in an inventory get no idle effect here; the item component starts it when
            // they leave the inventory.
            if (!InInventory)
                StartVfx();
        }

        /// <summary>
        /// Stops and releases the idle effect before the base disposal tears down the object.
        /// </summary>
        public override void Dispose()
        {
            StopVfx();

            base.Dispose();
        }

        /// <summary>
        /// Writes the recipe key, mixed flag and creator id. The creation time is stored as an age
        /// in ticks rather than an absolute time, so the importing side can rebuild it against its
        /// own clock.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            writer.WriteString(kAlchemyRecipeKey, this.mAlchemyRecipeKey);
            writer.WriteBool(kIsMixedDrink, this.mIsMixedDrink);
            writer.WriteUint64(kCreatorSimId, this.mCreatorSimId);

            // Example: a potion created at tick 1000 and exported at tick 1500 writes an age of
            // 500.
            long ticksSinceCreation = SimClock.CurrentTicks - this.mCreationTime.Ticks;
            writer.WriteInt64(kTicksSinceCreation, ticksSinceCreation);

            return result;
        }

        /// <summary>
        /// Reads the same properties, using defaults when one is missing: a null key, not mixed,
        /// creator 0, age 0. It then re-resolves the recipe and applies visuals. The value returned
        /// is the result of InitAlchemyCommon, which replaces the base import result.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);

            reader.ReadString(kAlchemyRecipeKey, out this.mAlchemyRecipeKey, null);
            reader.ReadBool(kIsMixedDrink, out this.mIsMixedDrink, false);
            reader.ReadUint64(kCreatorSimId, out this.mCreatorSimId, 0);

            long ticksSinceCreation;
            reader.ReadInt64(kTicksSinceCreation, out ticksSinceCreation, 0);
            // Continuing the export example: imported when the clock reads 9000, an age of 500
            // gives a creation time of 8500, so the elapsed time since creation carries over.
            mCreationTime = new DateAndTime(SimClock.CurrentTicks - ticksSinceCreation);

            result = InitAlchemyCommon();

            // Visuals are applied only when the imported key resolved to a valid recipe; otherwise
            // the object keeps its current look.
            if (IsDataValid())
                SetModelMaterialGeometryStates();

            return result;
        }

        /// <summary>
        /// The catalog name and the cost both come from the recipe, so both expect a resolved
        /// recipe.
        /// </summary>
        public override string CatalogName
        {
            get { return mAlchemyRecipe.Name; }
        }

        public override int Cost
        {
            get { return mAlchemyRecipe.Price; }
        }

        /// <summary>
        /// When the parent is a metal, mineral or potion display case, the case's
        /// OnObjectRemovedFromShelf runs first, then the base unparenting.
        /// </summary>
        public override void OnUnParent(IGameObject parent)
        {
            IMetalMineralPotionDisplayCase metalMineralPotionDisplayCase = parent as IMetalMineralPotionDisplayCase;
            if (metalMineralPotionDisplayCase != null)
            {
                metalMineralPotionDisplayCase.OnObjectRemovedFromShelf(this);
            }

            base.OnUnParent(parent);
        }

        /// <summary>
        /// Left empty, so the base daily value change never runs for potions.
        /// </summary>
        public override void AppreciateDepreciateDailyUpdate()
        {
            // Do nothing
        }

        /// <summary>
        /// The default thumbnail uses the medium size.
        /// </summary>
        public override ThumbnailKey GetThumbnailKey()
        {
            return GetThumbnailKey(ThumbnailSize.Medium);
        }

        /// <summary>
        /// Mixed drinks build a key from the model and states chosen in
        /// SetModelMaterialGeometryStates; an empty state name passes 0 instead of a hash. Other
        /// potions use the recipe's own thumbnail.
        /// </summary>
        public ThumbnailKey GetThumbnailKey(ThumbnailSize thumbnailSize)
        {
            if (mIsMixedDrink)
            {
                uint geometryState = 0;
                uint materialState = 0;
                if (!string.IsNullOrEmpty(mGeometryState))
                    geometryState = ResourceUtils.HashString32(mGeometryState);
                if (!string.IsNullOrEmpty(mMaterialName))
                    materialState = ResourceUtils.HashString32(mMaterialName);
                // Geometry and material states are passed as 32-bit hashes of their names,
                // together with the model resource key for the stored data version.
                return new ThumbnailKey(Sims3.UI.UIUtils.GetModelResourceKey(mModelName, mRequiredDataVersion), thumbnailSize, geometryState, materialState);
            }
            return mAlchemyRecipe.GetThumbnailKey(thumbnailSize, 0);
        }

        /// <summary>
        /// Returns null for creator id 0 without searching; otherwise returns whatever
        /// SimDescription.Find gives for that id.
        /// </summary>
        public SimDescription CreatorSim
        {
            get
            {
                SimDescription creatorSimDesc = null;
                if (mCreatorSimId != 0)
                    creatorSimDesc = SimDescription.Find(mCreatorSimId);

                return creatorSimDesc;
            }
        }

        /// <summary>
        /// After the base sale handling, credits the creator's Spellcraft skill with the sale and
        /// with XP for earning money, then reports the payment for the active Sim as a
        /// sold-alchemy-item GotPaidEvent.
        /// </summary>
        public override void SoldFor(int value)
        {
            base.SoldFor(value);

            // Give alchemy progression for selling an alchemy item
            SimDescription simDesc = CreatorSim;
            // Potions with no creator, or whose creator cannot be found or has no Spellcraft
            // skill, give no skill credit.
            if (simDesc != null)
            {
                SpellcraftSkill spellcraftSkill = simDesc.SkillManager.GetElement(SkillNames.Spellcraft) as SpellcraftSkill;
                if (spellcraftSkill != null)
                {
                    spellcraftSkill.OnPotionSold(value);
                    spellcraftSkill.UpdateXpForEarningMoney(value);
                }
            }

            // The event goes to the active Sim, not the creator, so it is sent even when no
            // creator credit was given.
            if (Sim.ActiveActor != null)
            {
                EventTracker.SendEvent(new GotPaidEvent(Sim.ActiveActor, value, GotPaidEvent.PayType.kSoldAlchemyItem));
            }
        }

        /// <summary>
        /// Valid potions use the recipe's environment tuning; invalid ones fall back to the base
        /// object's.
        /// </summary>
        public override GameObject.EnvironmentMotive EnvironmentTuning
        {
            get
            {
                if (this.IsValid)
                    return mAlchemyRecipe.EnvironmentTuning;
                return base.EnvironmentTuning;
            }
        }

        /// <summary>
        /// A mixed drink never stacks, and a potion refuses to stack with a mixed drink or with a
        /// potion of a different recipe key. Every other case, including non-potion objects, is
        /// left to the base class. Example: two CurePotion potions reach the base check, while
        /// CurePotion and MinorCurePotion do not.
        /// </summary>
        public override bool StacksWith(IGameObject other)
        {
            if (this.mIsMixedDrink)
                return false;

            AlchemyPotion otherPotion = other as AlchemyPotion;
            if (otherPotion != null)
            {
                if (otherPotion.mIsMixedDrink ||
                    this.RecipeKey != otherPotion.RecipeKey)
                {
                    return false;
                }
            }

            return base.StacksWith(other);
        }

        public override bool PackForMovingOverride()
        {
            return true;
        }

        /// <summary>
        /// Hand-tool pickup is allowed on the home lot, on community lots and on other residential
        /// lots alike.
        /// </summary>
        public override bool HandToolAllowUserPickup()
        {
            return true;
        }

        protected override bool HandToolAllowUserPickupOnCommunityLot()
        {
            return true;
        }

        protected override bool HandToolAllowPickupOnOtherResidentialLots()
        {
            return true;
        }

        /// <summary>
        /// Nothing extra happens after a Sim places the potion.
        /// </summary>
        public void PostPlacedBehavior(Sim actor)
        { }

        /// <summary>
        /// Placement state flags required by IPlaceableObject; this class only stores them.
        /// </summary>
        public bool BeingPlaced { get { return mBeingPlaced; } set { mBeingPlaced = value; } }
        private bool mBeingPlaced = false;

        public bool Placed { get { return mPlaced; } set { mPlaced = value; } }
        private bool mPlaced = false;

        public bool CanBeStowedInWorld { get { return true; } }

        /// <summary>
        /// Inventory moves are refused while any Sim is using the potion, that is while
        /// ActorsUsingMe is not empty; CanAddToInventory applies the same rule.
        /// </summary>
        public bool CanBePutInInventory { get { return ActorsUsingMe.Count == 0; } }

        public bool CanBePlacedOnOtherResidentialLots { get { return true; } }

        /// <summary>
        /// Sims carrying the potion route to within 1.0 of this object.
        /// </summary>
        public float CarryRouteToObjectRadius { get { return 1.0f; } }

        public virtual bool CanAddToInventory(Inventory inventory)
        {
            return ActorsUsingMe.Count == 0;
        }

        /// <summary>
        /// Applies the recipe's effects from Actor to Target, then sends zombie-master and healer
        /// events, gives Spellcraft credit and events when occults were actually removed or added,
        /// and adds a buff for skeptics. It returns the success reported by GiveConsumptionEffects,
        /// or false for an invalid potion. Callers run the recipe's consumption callback before
        /// this and send their own use event afterwards.
        /// </summary>
        public virtual bool DoDrinkBehavior(Sim Actor, Sim Target, InteractionInstance interaction)
        {
            bool success = false;
            if (this.IsValid)
            {
                // Occult snapshot taken before the effects; it is compared afterwards to tell
                // whether the potion really cured or transformed the target.
                OccultTypes pre = Target.OccultManager.CurrentOccultTypes;

                string toastString = string.Empty;
                bool isCurable = false;
                // Checked before the effects run, so it reflects the buffs the target had at the
                // moment of use.
                if ((mAlchemyRecipe.Key == "CurePotion") && (Target.BuffManager.HasAnyElement(kCurableBuffs)))
                {
                    isCurable = true;
                }
                if ((mAlchemyRecipe.Key == "MinorCurePotion") && (Target.BuffManager.HasAnyElement(kCurableBuffsMinor)))
                {
                    isCurable = true;
                }

                // We don't want the player to save the game while we are changing a sims occult, just let Gameflow save again a bit later.
                try
                {
                    // Saving is disabled while occult state changes and re-enabled in the finally
                    // block, so an exception in the effects cannot leave saving switched off.
                    Gameflow.Singleton.DisableSave(interaction, "Ui/Caption/Global:SaveDisabled");

                    Origin consumptionOrigin = Origin.FromElixir;
                    // Curious dew uses its own origin, so whatever it applies is tagged
                    // FromCuriousDew rather than FromElixir.
                    if (IsCuriousDew)
                        consumptionOrigin = Origin.FromCuriousDew;
                    success = mAlchemyRecipe.GiveConsumptionEffects(Actor, Target, consumptionOrigin, ref toastString);
                }
                finally
                {
                    Gameflow.Singleton.EnableSave(interaction);
                }

                // For the PermaZombifiedPotion key, the zombie-master event credits the actor when
                // the actor is someone other than the target. When a Sim doses itself, or there is
                // no actor, the credit goes to the potion's creator if that Sim is instantiated.
                if (mAlchemyRecipe.Key == "PermaZombifiedPotion")
                {
                    if (Actor != null && Actor != Target)
                    {
                        EventTracker.SendEvent(EventTypeId.kZombieMaster, Actor, Target);
                    }
                    else if ((CreatorSim != null) && (CreatorSim.CreatedSim != null))
                    {
                        Sim creator = CreatorSim.CreatedSim;
                        if (creator != null)
                        {
                            EventTracker.SendEvent(EventTypeId.kZombieMaster, creator, Target);
                        }
                    }
                }

                // The healer event uses the same actor-or-creator rule. It is sent whenever a cure
                // potion met a curable buff, whether or not the effects succeeded.
                if (isCurable == true)
                {
                    if (Actor != null && Actor != Target)
                    {
                        EventTracker.SendEvent(EventTypeId.kMysticHealer, Actor, Target);
                    }
                    else if ((CreatorSim != null) && (CreatorSim.CreatedSim != null))
                    {
                        Sim creator = CreatorSim.CreatedSim;
                        if (creator != null)
                        {
                            EventTracker.SendEvent(EventTypeId.kMysticHealer, creator, Target);
                        }
                    }

                }

                if (success)
                {
                    // The actor's Spellcraft, not the target's or the creator's, receives cure and
                    // transformation credit, so Actor must be non-null whenever the effects
                    // succeed.
                    SpellcraftSkill spellcraftSkill = Actor.SkillManager.GetElement(SkillNames.Spellcraft) as SpellcraftSkill;

                    OccultTypes occultsRemoved = mAlchemyRecipe.GetOccultsThatCanBeRemoved();
                    // A cure counts only if the target had one of the removable occults before and
                    // HasOccultType on the removable set is false afterwards. A potion that
                    // removes an occult from a target who never had it sends nothing.
                    if (occultsRemoved != 0)
                    {
                        if ((pre & occultsRemoved) != 0 && !Target.OccultManager.HasOccultType(occultsRemoved))
                        {
                            // The target sim has been cured of some occults through the alchemy system
                            if (spellcraftSkill != null)
                                spellcraftSkill.OnCuredSim();
                            EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kCuredThroughAlchemy, Actor, Target, RecipeKey, 1, mIsMixedDrink, success, (uint)pre));
                        }
                    }

                    OccultTypes occultsAdded = mAlchemyRecipe.GetOccultsThatCanBeAdded();
                    if (occultsAdded != 0)
                    {
                        // Mirror of the cure check: the target had none of the addable occults
                        // before, and HasOccultType on that set is true afterwards.
                        if ((pre & occultsAdded) == 0 && Target.OccultManager.HasOccultType(occultsAdded))
                        {
                            // The target sim has been turned into some occults through the alchemy system
                            if (spellcraftSkill != null)
                                spellcraftSkill.OnTurnedSimIntoSupernatural();
                            EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kTurnedThroughAlchemy, Actor, Target, RecipeKey, 1, mIsMixedDrink, success, (uint)pre));
                        }
                    }

                }

                // A SupernaturalSkeptic target gets MagicalRubbish from any valid potion, whatever
                // the outcome.
                if (Target.HasTrait(TraitNames.SupernaturalSkeptic))
                    Target.BuffManager.AddElement(BuffNames.MagicalRubbish, Origin.FromElixir);
            }

            return success;
        }
        /// <summary>
        /// Creates a potion whose idle effect is allowed to show.
        /// </summary>
        public static AlchemyPotion CreatePotion(AlchemyRecipe recipe, bool isMixedDrink, ulong creatorSimId)
        {
            return CreatePotion(recipe, isMixedDrink, creatorSimId, false);
        }
        /// <summary>
        /// Builds init parameters (recipe key, mixed flag, creator, hide flag) and creates the
        /// object out of world; OnCreation reads the parameters back. Returns null for a null
        /// recipe or when the created object is not an AlchemyPotion.
        /// </summary>
        public static AlchemyPotion CreatePotion(AlchemyRecipe recipe, bool isMixedDrink, ulong creatorSimId, bool hideIdleVFX)
        {
            AlchemyPotion alchemyPotion = null;

            if (recipe != null)
            {
                AlchemyPotionParameters parameters = new AlchemyPotionParameters(recipe.Key, isMixedDrink, creatorSimId);
                parameters.mHideIdleVFX = hideIdleVFX;

                // A recipe may name its own subclass to instantiate; otherwise the base potion
                // class is used.
                string className = string.Empty;
                if (!string.IsNullOrEmpty(recipe.CustomClassName))
                    className = recipe.CustomClassName;
                else
                    className = "Sims3.Gameplay.Objects.Alchemy.AlchemyPotion";

                // Mixed drinks come from the tunable mysterious-drink instance and version, and
                // plain potions from the recipe's own instance and data version.
                if (isMixedDrink)
                    alchemyPotion = GlobalFunctions.CreateObjectOutOfWorld(kMysteriousDrinkMedatorInstanceName, kMysteriousDrinkMedatorProductVersion, className, parameters) as AlchemyPotion;
                else
                    alchemyPotion = GlobalFunctions.CreateObjectOutOfWorld(recipe.MedatorName, recipe.RequiredDataVersion, className, parameters) as AlchemyPotion;
            }

            return alchemyPotion;
        }
        /// <summary>
        /// Looks the recipe up by name and returns null when none matches.
        /// </summary>
        public static AlchemyPotion CreatePotion(string recipeName, bool isMixedDrink, ulong creatorSimId, bool hideIdleVFX)
        {
            AlchemyPotion alchemyPotion = null;

            AlchemyRecipe recipe = AlchemyRecipe.GetAlchemyRecipe(recipeName);
            if (recipe != null)
            {
                alchemyPotion = CreatePotion(recipe, isMixedDrink, creatorSimId, hideIdleVFX);
            }

            return alchemyPotion;
        }
        /// <summary>
        /// Uses AlchemyRecipe.GetRandomPotionRecipe with the idle effect allowed; returns null when
        /// no recipe comes back.
        /// </summary>
        public static AlchemyPotion CreateARandomPotion(bool isMixedDrink, ulong creatorSimId)
        {
            AlchemyPotion alchemyPotion = null;

            AlchemyRecipe recipe = AlchemyRecipe.GetRandomPotionRecipe();
            if (recipe != null)
            {
                alchemyPotion = CreatePotion(recipe, isMixedDrink, creatorSimId);
            }

            return alchemyPotion;
        }
        /// <summary>
        /// Same as CreateARandomPotion but draws from AlchemyRecipe.GetRandomAwardPotionRecipe.
        /// </summary>
        public static AlchemyPotion CreateARandomAwardPotion(bool isMixedDrink, ulong creatorSimId)
        {
            AlchemyPotion alchemyPotion = null;

            AlchemyRecipe recipe = AlchemyRecipe.GetRandomAwardPotionRecipe();
            if (recipe != null)
            {
                alchemyPotion = CreatePotion(recipe, isMixedDrink, creatorSimId);
            }

            return alchemyPotion;
        }
        /// <summary>
        /// Returns the first potion in the actor's inventory whose RecipeKey equals recipeName, or
        /// null. Mixed drinks keep their source recipe key, so they can match too.
        /// </summary>
        public static AlchemyPotion GetPotionOfTypeFromInventory(Sim actor, string recipeName)
        {
            List<AlchemyPotion> tempPotions = actor.Inventory.FindAll<AlchemyPotion>(false);
            if (tempPotions != null)
            {
                foreach (AlchemyPotion tempPotion in tempPotions)
                {
                    if (tempPotion.RecipeKey == recipeName)
                    {
                        return tempPotion;
                    }
                }
            }

            return null;
        }

        #region Interactions
        /// <summary>
        /// Player-only interaction for drinking a PotionDrink recipe. From the world the Sim
        /// routes, picks the potion up and moves it out of world; from the inventory the potion is
        /// removed first. Both paths end in RunCommon, which consumes and destroys the potion.
        /// </summary>
        private sealed class DrinkPotion : Interaction<Sim, AlchemyPotion>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, AlchemyPotion, DrinkPotion>
            {
                protected override bool Test(Sim a, AlchemyPotion target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A greyed-out tooltip only appears for a PotionDrink recipe the Sim cannot
                    // consume; every other failed condition returns false without a tooltip.
                    if (!target.mIsMixedDrink && !isAutonomous && !target.InUse && target.IsValid)
                    {
                        if (target.mAlchemyRecipe.Category == AlchemyRecipe.AlchemyRecipeCategory.PotionDrink)
                        {
                            if (target.mAlchemyRecipe.CanSimConsumeAlchemyRecipe(a))
                            {
                                return true;
                            }
                            else
                            {
                                greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a, "CanNotDrinkThisPotion"));
                            }
                        }
                    }

                    return false;
                }

                protected override string GetInteractionName(Sim actor, AlchemyPotion target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor, "DrinkPotion");
                }
            }
            protected override bool Run()
            {
                // Routes to within radius 0.5 of the potion; a false result ends the interaction
                // with no effects applied.
                bool routeSucceeded = Actor.RouteToObjectRadialRangeAndCheckInUse(Target, 0.5f, 1);
                if (routeSucceeded)
                {
                    // Plays A bottle in his/her hand animation.
                    Actor.PlaySoloAnimation("A_genericSwipe_pickUp_counter_x");
                    // The world copy is moved out of world before RunCommon; the flask is shown
                    // through the state machine actor.
                    Target.SetPosition(Vector3.OutOfWorld);

                    return RunCommon();
                }

                return false;
            }
            protected override bool RunFromInventory()
            {
                // A potion that cannot be removed from the actor's inventory is not drunk.
                if (!Actor.Inventory.TryToRemove(Target))
                    return false;

                return RunCommon();
            }
            /// <summary>
            /// The order of steps matters: animate, snapshot occults, run the recipe callback, call
            /// DoDrinkBehavior, play the recipe's jazz graph, credit Spellcraft, send the use
            /// event, notify, then destroy. It returns true even when the effects fail, because the
            /// potion is consumed either way.
            /// </summary>
            private bool RunCommon()
            {
                this.StandardEntry();
                this.BeginCommodityUpdates();

                // Animate Sim
                this.AcquireStateMachine("AlchemyPotion");
                this.SetActor("x", Actor);
                this.SetActor("potionFlask", Target);
                // Age and product version are set before entering the state, so the state machine
                // has them when the drink animation runs.
                this.SetParameter("Age", Actor.SimDescription.Age);
                this.SetParameter("ProductVersion", ProductVersion.BaseGame);
                this.EnterState("x", "EnterPotion");
                this.AnimateSim("DrinkPotionExit");

                // Always do the drink vfx
                if (!string.IsNullOrEmpty(Target.mAlchemyRecipe.DrinkVFXName))
                {
                    VisualEffect.FireOneShotEffect(Target.mAlchemyRecipe.DrinkVFXName, Actor, Sim.FXJoints.Pelvis);
                }

                // Give player effects and determine if successful
                OccultTypes pre = Actor.OccultManager.CurrentOccultTypes;
                // The occult snapshot above is taken before this callback, while DoDrinkBehavior
                // takes its own snapshot after it; the use event below reports the earlier state.
                Target.mAlchemyRecipe.CallConsumptionEffectCallback(Actor, Actor);
                bool success = Target.DoDrinkBehavior(Actor, Actor, this);

                //Do the potion jazz
                if (GameUtils.IsInstalled(Target.mAlchemyRecipe.ConsumptionEffectJazzGraphVersion) &&
                    !string.IsNullOrEmpty(Target.mAlchemyRecipe.ConsumptionEffectJazzGraphName))
                { 
                    // The recipe's reaction graph plays only when its product version is installed
                    // and a graph name is set; it reuses actor "x" for the drinker.
                    EnterStateMachine(Target.mAlchemyRecipe.ConsumptionEffectJazzGraphName, "Enter", "x");
                    SetParameter("x:Age", Actor.SimDescription.Age);
                    SetParameter("ProductVersion", Target.mAlchemyRecipe.ConsumptionEffectJazzGraphVersion);
                    AnimateSim("Exit");
                }

                // Send events and notifications to player
                SpellcraftSkill spellcraftSkill = Actor.SkillManager.GetElement(SkillNames.Spellcraft) as SpellcraftSkill;
                if (spellcraftSkill != null)
                    spellcraftSkill.OnDrinkPotion(Target.mAlchemyRecipe);

                // Sent for every drink, carrying the mixed flag, the success result and the
                // pre-effect occult bits cast to uint.
                EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kUseAlchemyObject, Actor, Actor, Target.RecipeKey, 1, Target.mIsMixedDrink, success, (uint)pre));

                // Success shows the recipe's effect notification; failure plays the failure effect
                // and its notification. Each one is skipped when its string is empty.
                if (success)
                {
                    string successString = Target.mAlchemyRecipe.LocalizeEffectTNS(Actor);
                    if (!string.IsNullOrEmpty(successString))
                    {
                        Actor.ShowTNSIfSelectable(successString, StyledNotification.NotificationStyle.kSystemMessage, Target.ObjectId, Actor.ObjectId);
                    }
                }
                else
                {
                    // Play a fail vfx
                    if (!string.IsNullOrEmpty(Target.mAlchemyRecipe.FailureVFXName))
                    {
                        VisualEffect.FireOneShotEffect(Target.mAlchemyRecipe.FailureVFXName, Actor, Sim.FXJoints.Pelvis);
                    }

                    string failString = Target.mAlchemyRecipe.LocalizeFailureEffectTNS(Actor);
                    if (!string.IsNullOrEmpty(failString))
                    {
                        Actor.ShowTNSIfSelectable(failString, StyledNotification.NotificationStyle.kSystemMessage, Target.ObjectId, Actor.ObjectId);
                    }
                }

                this.EndCommodityUpdates(true);
                this.StandardExit();
                // Destroyed after StandardExit; the potion is consumed whether or not the effects
                // succeeded.
                DestroyObject(Target);

                return true;
            }
            public override void Cleanup()
            {
                base.Cleanup();
            }
            /// <summary>
            /// A saved interaction survives loading only when its potion still exists and has a
            /// valid recipe.
            /// </summary>
            public override bool OnLoadFixup()
            {
                if (base.OnLoadFixup() && (Target != null) && Target.IsValid)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Drinking a mixed drink. Unlike DrinkPotion this is open to autonomy, so any Sim may
        /// drink it, with a grace period that keeps the maker from drinking it autonomously.
        /// </summary>
        private sealed class DrinkMysteriousDrink : Interaction<Sim, AlchemyPotion>
        {
            /// <summary>
            /// Example: with 360, an autonomous maker who created the drink 200 minutes ago is
            /// refused, while at 400 minutes it may drink. A player-directed maker is never refused
            /// by this rule.
            /// </summary>
            [Tunable, TunableComment("Range:  1 - Inf  Description:  How long in minutes until an autonomous Sim who made the mysterious drink forgets about it and can drink it")]
            private static int kForgotIMadeItTime = 360;

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, AlchemyPotion, DrinkMysteriousDrink>
            {
                protected override bool Test(Sim a, AlchemyPotion target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only valid, unused mixed drinks qualify, and the drinker must also pass the
                    // recipe's consumption check.
                    if (!target.mIsMixedDrink ||
                        target.InUse ||
                        !target.IsValid)
                    {
                        return false;
                    }

                    if (!target.mAlchemyRecipe.CanSimConsumeAlchemyRecipe(a))
                    {
                        return false;
                    }

                    // don't let drink and ignore it forever
                    if (isAutonomous && a.SimDescription.SimDescriptionId == target.mCreatorSimId && SimClock.ElapsedTime(TimeUnit.Minutes, target.mCreationTime) < DrinkMysteriousDrink.kForgotIMadeItTime)
                    {
                        return false;
                    }

                    return true;
                }

                protected override string GetInteractionName(Sim actor, AlchemyPotion target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor, "DrinkMixedPotion");
                }
            }
            protected override bool Run()
            {
                bool routeSucceeded = Actor.RouteToObjectRadialRangeAndCheckInUse(Target, 0.5f, 1);
                if (routeSucceeded)
                {
                    // Plays A bottle in his/her hand animation.
                    Actor.PlaySoloAnimation("A_genericSwipe_pickUp_counter_x");
                    Target.SetPosition(Vector3.OutOfWorld);

                    return RunCommon();
                }

                return false;
            }
            protected override bool RunFromInventory()
            {
                if (!Actor.Inventory.TryToRemove(Target))
                    return false;

                return RunCommon();
            }
            private bool RunCommon()
            {
                this.StandardEntry();
                this.BeginCommodityUpdates();

                // Animate Sim
                this.AcquireStateMachine("AlchemyPotion");
                this.SetActor("x", Actor);
                // The drink is bound to the glassbar actor here, where DrinkPotion binds the
                // potionFlask actor.
                this.SetActor("glassbar", Target);
                this.SetParameter("Age", Actor.SimDescription.Age);
                this.SetParameter("ProductVersion", ProductVersion.BaseGame);
                this.EnterState("x", "EnterPotion");
                this.AnimateSim("DrinkMysteriousDrinkExit");

                // Always do the drink vfx
                if (!string.IsNullOrEmpty(Target.mAlchemyRecipe.DrinkVFXName))
                {
                    VisualEffect.FireOneShotEffect(Target.mAlchemyRecipe.DrinkVFXName, Actor, Sim.FXJoints.Pelvis);
                }

                // Give player effects and determine if successful
                OccultTypes pre = Actor.OccultManager.CurrentOccultTypes;
                Target.mAlchemyRecipe.CallConsumptionEffectCallback(Actor, Actor);
                bool success = Target.DoDrinkBehavior(Actor, Actor, this);

                // A maker who drinks their own mixed drink gets PrankBackfire on top of the
                // potion's effects.
                if (Actor.SimDescription.SimDescriptionId == Target.mCreatorSimId)
                    Actor.BuffManager.AddElement(BuffNames.PrankBackfire, Origin.FromElixir);

                //Do the potion jazz
                if (GameUtils.IsInstalled(Target.mAlchemyRecipe.ConsumptionEffectJazzGraphVersion) &&
                    !string.IsNullOrEmpty(Target.mAlchemyRecipe.ConsumptionEffectJazzGraphName))
                {
                    EnterStateMachine(Target.mAlchemyRecipe.ConsumptionEffectJazzGraphName, "Enter", "x");
                    SetParameter("x:Age", Actor.SimDescription.Age);
                    SetParameter("ProductVersion", Target.mAlchemyRecipe.ConsumptionEffectJazzGraphVersion);
                    AnimateSim("Exit");
                }

                // Send events and notifications to player
                EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kUseAlchemyObject, Actor, Actor, Target.RecipeKey, 1, Target.mIsMixedDrink, success, (uint)pre));

                // Unlike DrinkPotion, there is no Spellcraft drink credit here; only the use event
                // above is sent before the notifications.
                if (success)
                {
                    string successString = Target.mAlchemyRecipe.LocalizeEffectTNS(Actor);
                    if (!string.IsNullOrEmpty(successString))
                    {
                        Actor.ShowTNSIfSelectable(successString, StyledNotification.NotificationStyle.kSystemMessage, Target.ObjectId, Actor.ObjectId);
                    }
                }
                else
                {
                    // Play a fail vfx
                    if (!string.IsNullOrEmpty(Target.mAlchemyRecipe.FailureVFXName))
                    {
                        VisualEffect.FireOneShotEffect(Target.mAlchemyRecipe.FailureVFXName, Actor, Sim.FXJoints.Pelvis);
                    }

                    string failString = Target.mAlchemyRecipe.LocalizeFailureEffectTNS(Actor);
                    if (!string.IsNullOrEmpty(failString))
                    {
                        Actor.ShowTNSIfSelectable(failString, StyledNotification.NotificationStyle.kSystemMessage, Target.ObjectId, Actor.ObjectId);
                    }
                }

                this.EndCommodityUpdates(true);
                this.StandardExit();
                // As in DrinkPotion, the drink is destroyed after exit whatever the outcome.
                DestroyObject(Target);

                return true;
            }
            public override bool OnLoadFixup()
            {
                if (base.OnLoadFixup() && (Target != null) && Target.IsValid)
                {
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// A Sim throws a PotionThrow potion or a curious dew at itself. The effects follow the
        /// same sequence as DrinkPotion, and the throw visuals are fired from an animation event.
        /// </summary>
        internal sealed class ThrowAlchemyPotion : Interaction<Sim, AlchemyPotion>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, AlchemyPotion, ThrowAlchemyPotion>
            {
                protected override bool Test(Sim a, AlchemyPotion target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Player-only, unused, valid, non-mixed potions. A greyed tooltip appears only
                    // for a throwable category the Sim cannot consume.
                    if (!target.mIsMixedDrink && !isAutonomous && !target.InUse && target.IsValid)
                    {
                        AlchemyRecipe.AlchemyRecipeCategory category = target.mAlchemyRecipe.Category;
                        if (category == AlchemyRecipe.AlchemyRecipeCategory.PotionThrow || category == AlchemyRecipe.AlchemyRecipeCategory.CuriousDew)
                        {
                            if (target.mAlchemyRecipe.CanSimConsumeAlchemyRecipe(a))
                            {
                                return true;
                            }
                            else
                            {
                                greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(a, GreyedOutTooltipLocKey(category)));
                            }
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Chooses the dew wording or the potion wording for the greyed-out tooltip.
                /// </summary>
                private string GreyedOutTooltipLocKey(AlchemyRecipe.AlchemyRecipeCategory category)
                {
                    if (category == AlchemyRecipe.AlchemyRecipeCategory.CuriousDew)
                        return "CanNotThrowThisCuriousDewAtYourSelf";
                    return "CanNotThrowThisPotionAtYourSelf";
                }

                protected override string GetInteractionName(Sim actor, AlchemyPotion target, InteractionObjectPair iop)
                {
                    if (target != null && target.IsCuriousDew)
                        return LocalizeString(actor, "ThrowCuriousDew");

                    return LocalizeString(actor, "ThrowAlchemyPotion");
                }
            }
            protected override bool Run()
            {
                bool routeSucceeded = Actor.RouteToObjectRadialRangeAndCheckInUse(Target, 0.5f, 1);
                if (routeSucceeded)
                {
                    // Plays A bottle in his/her hand animation.
                    Actor.PlaySoloAnimation("A_genericSwipe_pickUp_counter_x");
                    Target.SetPosition(Vector3.OutOfWorld);

                    return RunCommon();
                }

                return false;
            }
            protected override bool RunFromInventory()
            {
                if (!Actor.Inventory.TryToRemove(Target))
                    return false;

                return RunCommon();
            }
            private bool RunCommon()
            {
                this.StandardEntry();
                this.BeginCommodityUpdates();

                // Animate Sim
                this.AcquireStateMachine("AlchemyPotion");
                this.SetActor("x", Actor);
                this.SetActor("potionFlask", Target);
                this.SetParameter("Age", Actor.SimDescription.Age);
                this.SetParameter("ProductVersion", ProductVersion.BaseGame);
                this.EnterState("x", "EnterPotion");
                // Animation event 101 calls ThrowVFXEvent synchronously during the ThrowPotionExit
                // clip, so the hand and ground effects play at that point of the throw.
                this.AddSynchronousOneShotScriptEventHandler(101, ThrowVFXEvent);
                this.AnimateSim("ThrowPotionExit");

                // Give player effects and determine if successful
                OccultTypes pre = Actor.OccultManager.CurrentOccultTypes;
                Target.mAlchemyRecipe.CallConsumptionEffectCallback(Actor, Actor);
                bool success = Target.DoDrinkBehavior(Actor, Actor, this);

                //Do the potion jazz
                if (GameUtils.IsInstalled(Target.mAlchemyRecipe.ConsumptionEffectJazzGraphVersion) &&
                    !string.IsNullOrEmpty(Target.mAlchemyRecipe.ConsumptionEffectJazzGraphName))
                {
                    EnterStateMachine(Target.mAlchemyRecipe.ConsumptionEffectJazzGraphName, "Enter", "x");
                    SetParameter("x:Age", Actor.SimDescription.Age);
                    SetParameter("ProductVersion", Target.mAlchemyRecipe.ConsumptionEffectJazzGraphVersion);
                    AnimateSim("Exit");
                }

                // Send events and notifications to player
                SpellcraftSkill spellcraftSkill = Actor.SkillManager.GetElement(SkillNames.Spellcraft) as SpellcraftSkill;
                if (spellcraftSkill != null)
                    spellcraftSkill.OnThrowPotionAtSelf(Target.mAlchemyRecipe);

                // Dew throws send kUsedDew plus self-use events (RainbowDew adds an extra one) and
                // skip kUseAlchemyObject; other potions send only kUseAlchemyObject.
                if (Target.mAlchemyRecipe.Category == AlchemyRecipe.AlchemyRecipeCategory.CuriousDew)
                {
                    AlchemyObjectEvent evt = new AlchemyObjectEvent(EventTypeId.kUsedDew, Actor, Actor, Target.RecipeKey);
                    EventTracker.SendEvent(evt);
                    if (Target.mAlchemyRecipe.Key == "RainbowDew")
                        EventTracker.SendEvent(EventTypeId.kUsedRainbowDewOnSelf, Actor);
                    EventTracker.SendEvent(EventTypeId.kUsedDewOnSelf, Actor);
                }
                else
                {
                    EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kUseAlchemyObject, Actor, Actor, Target.RecipeKey, 1, Target.mIsMixedDrink, success, (uint)pre));
                }

                if (success)
                {
                    string successString = Target.mAlchemyRecipe.LocalizeEffectTNS(Actor);
                    if (!string.IsNullOrEmpty(successString))
                    {
                        Actor.ShowTNSIfSelectable(successString, StyledNotification.NotificationStyle.kSystemMessage, Target.ObjectId, Actor.ObjectId);
                    }
                }
                else
                {
                    // Play a fail vfx
                    if (!string.IsNullOrEmpty(Target.mAlchemyRecipe.FailureVFXName))
                    {
                        VisualEffect.FireOneShotEffect(Target.mAlchemyRecipe.FailureVFXName, Actor, Sim.FXJoints.Pelvis);
                    }

                    string failString = Target.mAlchemyRecipe.LocalizeFailureEffectTNS(Actor);
                    if (!string.IsNullOrEmpty(failString))
                    {
                        Actor.ShowTNSIfSelectable(failString, StyledNotification.NotificationStyle.kSystemMessage, Target.ObjectId, Actor.ObjectId);
                    }
                }

                this.EndCommodityUpdates(true);
                this.StandardExit();
                DestroyObject(Target);

                return true;
            }
            /// <summary>
            /// Plays the hand effect on the right hand and the ground effect at the right toe; each
            /// is skipped when the recipe leaves its name empty.
            /// </summary>
            private void ThrowVFXEvent(StateMachineClient smc, IEvent evt)
            {
                if (!string.IsNullOrEmpty(Target.mAlchemyRecipe.ThrowAtSelfHandVFXName))
                {
                    VisualEffect.FireOneShotEffect(Target.mAlchemyRecipe.ThrowAtSelfHandVFXName, Actor, Sim.FXJoints.RightHand);
                }
                if (!string.IsNullOrEmpty(Target.mAlchemyRecipe.ThrowAtSelfGroundVFXName))
                {
                    VisualEffect.FireOneShotEffect(Target.mAlchemyRecipe.ThrowAtSelfGroundVFXName, Actor, Sim.FXJoints.RightToe);
                }
            }
            public override bool OnLoadFixup()
            {
                if (base.OnLoadFixup() && (Target != null) && Target.IsValid)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Turns a plain potion into a mysterious drink. A new mixed AlchemyPotion with the same
        /// recipe is created, animated together with the source, and added to the actor's
        /// inventory, and the source potion is destroyed.
        /// </summary>
        private sealed class MixAlchemyPotionIntoDrink : Interaction<Sim, AlchemyPotion>
        {
            /// <summary>
            /// Compared to SkillLevel with &gt;=, so with 5 a Sim at Spellcraft level 5 may mix;
            /// Sims without the skill never can.
            /// </summary>
            [Tunable, TunableComment("Range:  1 - 10  Description:  Alchemy Skill needed to perform the mix into drink interaction")]
            private static int kAlchemyNeededToMix = 5;

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, AlchemyPotion, MixAlchemyPotionIntoDrink>
            {
                protected override bool Test(Sim a, AlchemyPotion target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!isAutonomous && !target.InUse && !target.mIsMixedDrink && target.IsValid)
                    {
                        SpellcraftSkill skill = a.SkillManager.GetElement(SkillNames.Spellcraft) as SpellcraftSkill;
                        if (skill != null && skill.SkillLevel >= kAlchemyNeededToMix)
                            return true;
                    }

                    return false;
                }

                protected override string GetInteractionName(Sim actor, AlchemyPotion target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor, "MixAlchemyPotionIntoDrink");
                }
            }
            protected override bool Run()
            {
                bool routeSucceeded = Actor.RouteToObjectRadialRangeAndCheckInUse(Target, 0.5f, 1);
                if (routeSucceeded)
                {
                    // Plays A bottle in his/her hand animation.
                    Actor.PlaySoloAnimation("A_genericSwipe_pickUp_counter_x");
                    // Turn off the idle vfx on the potion
                    Target.StopVfx();
                    Target.SetPosition(Vector3.OutOfWorld);

                    return RunCommon();
                }

                return false;
            }
            protected override bool RunFromInventory()
            {
                // Raised before removal because leaving the inventory would otherwise restart the
                // idle effect through PotionItemComponent. It is reset if removal fails, so a
                // potion left in the inventory behaves normally.
                Target.mHideIdleVFX = true;

                if (!Actor.Inventory.TryToRemove(Target))
                {
                    Target.mHideIdleVFX = false;
                    return false;
                }

                return RunCommon();
            }
            private bool RunCommon()
            {
                this.StandardEntry();
                this.BeginCommodityUpdates();

                // Create the mysterious drink
                AlchemyPotion mixedDrink = AlchemyPotion.CreatePotion(Target.mAlchemyRecipe, true, Actor.SimDescription.SimDescriptionId, true);

                // Animate Sim
                this.AcquireStateMachine("AlchemyPotion");
                // The mixed drink above is created out of world with its idle effect hidden and
                // the actor as creator, so DrinkMysteriousDrink's maker rules apply to this Sim.
                this.SetActor("x", Actor);
                this.SetActor("potionFlask", Target);
                this.SetActor("glassbar", mixedDrink);
                this.SetParameter("Age", Actor.SimDescription.Age);
                this.SetParameter("ProductVersion", ProductVersion.BaseGame);
                this.EnterState("x", "EnterPotion");
                this.AnimateSim("MixIntoDrinkExit");

                // Mix the drink
                Actor.Inventory.TryToAdd(mixedDrink);
                // Cleared only after the drink has been added to the inventory, so it stayed dark
                // during the animation and will show its effect when it is later taken out.
                mixedDrink.mHideIdleVFX = false;

                // Send events and notifications to player
                SpellcraftSkill spellcraftSkill = Actor.SkillManager.GetElement(SkillNames.Spellcraft) as SpellcraftSkill;
                if (spellcraftSkill != null)
                    spellcraftSkill.OnMixAlchemyPotionIntoDrink(Target.mAlchemyRecipe);

                this.EndCommodityUpdates(true);
                this.StandardExit();
                // The source potion is destroyed after exit; its recipe lives on in the mixed
                // drink.
                DestroyObject(Target);

                return true;
            }
            public override bool OnLoadFixup()
            {
                if (base.OnLoadFixup() && (Target != null) && Target.IsValid)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Throws a potion at another Sim using two linked instances of this class. The thrower
        /// instance (Thrower true) routes to jig side B and drives the animation, effects and
        /// relationship change. The target instance is created by the thrower and queued next on
        /// the target Sim; it routes to side A and loops until the thrower marks it finished.
        /// </summary>
        public class ThrowAtSim : Interaction<Sim, AlchemyPotion>
        {
            /// <summary>
            /// Applied in RunCommon: with 50, the target must be within 50 of the thrower, checked
            /// as a squared distance of 2500.
            /// </summary>
            [Tunable, TunableComment("Range: Positive Float  Description:  Maximum distance Target Sim can be away from actor after actor has routed to the potion before throwing")]
            private static float kMaxDistanceFromActorAfterRouting = 50;
            /// <summary>
            /// Used only when the source lot is the world lot. On any other lot the limit is 0,
            /// which IsPossibleTarget treats as no distance limit.
            /// </summary>
            [Tunable, TunableComment("Range: Positive Float  Description:  When determining possible target Sims this is the Maximum distance a Target Sim can be away from the actor or potion when the actor or potion is on the world lot")]
            private static float kMaxDistanceWhenOnWorldLot = 50;

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// True for the thrower instance; the thrower sets it to false on the instance it
            /// queues for the target.
            /// </summary>
            private bool mThrower = true;

            /// <summary>
            /// Invisible two-person jig placed at the target Sim; the thrower creates it and hands
            /// it to the target instance.
            /// </summary>
            private SocialJigTwoPerson mJig;
            public SocialJigTwoPerson Jig
            {
                get { return mJig; }
                set { mJig = value; }
            }

            /// <summary>
            /// Set on both instances by the thrower; ThrowVFXEvent reads TargetSim and ThrowingSim
            /// to place the effects.
            /// </summary>
            private Sim mTargetSim;
            public Sim TargetSim
            {
                get { return mTargetSim; }
                set { mTargetSim = value; }
            }

            private Sim mThrowingSim;
            public Sim ThrowingSim
            {
                get { return mThrowingSim; }
                set { mThrowingSim = value; }
            }

            public bool Thrower
            {
                get { return mThrower; }
                set { mThrower = value; }
            }

            /// <summary>
            /// Set once this instance has finished routing to its jig side; the thrower waits until
            /// both instances report it.
            /// </summary>
            private bool mRouteComplete = false;
            public bool RouteComplete
            {
                get { return mRouteComplete; }
            }

            /// <summary>
            /// The target Sim's linked instance, kept by the thrower for the wait loop.
            /// </summary>
            private ThrowAtSim mInstance;

            /// <summary>
            /// On the target Sim's instance the queue shows a being-thrown-at label, with dew or
            /// potion wording, instead of the throw name.
            /// </summary>
            public override string GetInteractionName()
            {
                if (!mThrower)
                {
                    if (Target.IsCuriousDew)
                        return LocalizeString("CuriousDewBeingThrownAt", Actor);
                    return LocalizeString("BeingThrownAt", Actor);
                }

                return base.GetInteractionName();
            }

            /// <summary>
            /// Plays the thrower effect on the thrower's right hand and the target effect at the
            /// target's right toe; fired by animation event 101.
            /// </summary>
            private void ThrowVFXEvent(StateMachineClient smc, IEvent evt)
            {
                if (!string.IsNullOrEmpty(Target.mAlchemyRecipe.ThrowAtSimThrowerVFXName))
                {
                    VisualEffect.FireOneShotEffect(Target.mAlchemyRecipe.ThrowAtSimThrowerVFXName, mThrowingSim, Sim.FXJoints.RightHand);
                }
                if (!string.IsNullOrEmpty(Target.mAlchemyRecipe.ThrowAtSimTargetVFXName))
                {
                    VisualEffect.FireOneShotEffect(Target.mAlchemyRecipe.ThrowAtSimTargetVFXName, mTargetSim, Sim.FXJoints.RightToe);
                }
            }

            /// <summary>
            /// The default constructor gives the thrower's menu entry. The three-argument
            /// constructor builds the target's definition (ignore in-use, not thrower) or, from
            /// ThrowRandomDew, a thrower definition with a preselected target.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, AlchemyPotion, ThrowAtSim>, IInteractionDefinitionIsValidForStrangerTarget, IZombieAllowedDefinition
            {
                private bool mIgnoreInUse = false;
                private bool mIsThrower = true;

                public Sim mPreSelectedTargetSim = null;

                public Definition() : base()
                {
                    mIgnoreInUse = false;
                    mIsThrower = true;
                }
                public Definition(bool ignoreInUse, bool isThrower, Sim preSelectedTargetSim) : base()
                {
                    mIgnoreInUse = ignoreInUse;
                    mIsThrower = isThrower;
                    mPreSelectedTargetSim = preSelectedTargetSim;
                }

                protected override bool Test(Sim a, AlchemyPotion target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Autonomous use is allowed only when a target has been preselected.
                    if (!isAutonomous || mPreSelectedTargetSim != null)
                    {
                        // Definitions built with mIgnoreInUse skip the in-use check; the target
                        // instance is created that way.
                        if (mIgnoreInUse || !target.InUse)
                        {
                            if (target.IsValid && !target.mIsMixedDrink)
                            {
                                if (mIsThrower)
                                {
                                    // A preselected target that passes is accepted at once. If it
                                    // fails, any other valid target on the lot still lets the test
                                    // pass.
                                    if (mPreSelectedTargetSim != null)
                                    {
                                        if (AlchemyPotion.ThrowAtSim.CanUseOnPreSelectedTargetSim(a, target, mPreSelectedTargetSim))
                                        {
                                            return true;
                                        }
                                    }
                                    
                                    // findOnlyFirst stops at the first hit, because the test only
                                    // needs to know that at least one target exists.
                                    List<Sim> possibleTargetSims = ThrowAtSim.GetPossibleTargetSims(a, target, true);
                                    if (possibleTargetSims.Count > 0)
                                    {
                                        return true;
                                    }
                                }
                                else
                                {
                                    // The target side only checks that the hit Sim can consume the
                                    // recipe.
                                    if (target.mAlchemyRecipe.CanSimConsumeAlchemyRecipe(a))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }

                    return false;
                }

                /// <summary>
                /// The ellipsis marks that a Sim picker follows.
                /// </summary>
                protected override string GetInteractionName(Sim actor, AlchemyPotion target, InteractionObjectPair iop)
                {
                    if (target != null && target.IsCuriousDew)
                        return LocalizeString("ThrowCuriousDewAtSim", actor) + Localization.Ellipsis;

                    return base.GetInteractionName(actor, target, iop) + Localization.Ellipsis;
                }

                /// <summary>
                /// Lists every possible target for the picker, with one selectable row; with no
                /// targets, listObjs and headers stay null.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    listObjs = null;
                    headers = null;
                    NumSelectableRows = 1;

                    Sim actor = parameters.Actor as Sim;
                    AlchemyPotion potion = parameters.Target as AlchemyPotion;

                    List<Sim> possibleTargetSims = ThrowAtSim.GetPossibleTargetSims(actor, potion, false);
                    if (possibleTargetSims.Count > 0)
                        PopulateSimPicker(ref parameters, out listObjs, out headers, possibleTargetSims, false);
                }
            }

            /// <summary>
            /// Collects Sims on the relevant lot that IsPossibleTarget accepts. When the potion is
            /// in the actor's inventory, the actor's lot and position are used; otherwise the
            /// potion's own lot and position.
            /// </summary>
            public static List<Sim> GetPossibleTargetSims(Sim actor, AlchemyPotion potion, bool findOnlyFirst)
            {
                List<Sim> possibleTargetSims = new List<Sim>();

                Lot lot = null;
                float maxDistanceSquared = 0;
                GameObject sourceObject;
                if (potion.InInventory && actor.Inventory.Contains(potion))
                {
                    lot = actor.LotCurrent;
                    sourceObject = actor;
                }
                else
                {
                    lot = potion.LotCurrent;
                    sourceObject = potion;
                }

                // Example: on the world lot with kMaxDistanceWhenOnWorldLot 50 the limit is 2500
                // squared units; on a home lot it is 0, so every Sim on the lot passes the
                // distance step.
                if (lot.IsWorldLot)
                    maxDistanceSquared = kMaxDistanceWhenOnWorldLot * kMaxDistanceWhenOnWorldLot;
                else
                    maxDistanceSquared = 0;

                foreach (Sim possibleTargetSim in lot.GetSims())
                {
                    if (IsPossibleTarget(possibleTargetSim, actor, potion, lot, sourceObject, maxDistanceSquared))
                    {
                        possibleTargetSims.Add(possibleTargetSim);

                        if (findOnlyFirst)
                            break;
                    }
                }

                return possibleTargetSims;
            }

            /// <summary>
            /// Requires a valid potion, then checks the preselected Sim through the recipe
            /// overload.
            /// </summary>
            public static bool CanUseOnPreSelectedTargetSim(Sim actor, AlchemyPotion potion, Sim preSelectedTargetSim)
            {
                return (potion.IsValid && CanUseOnPreSelectedTargetSim(actor, potion.TheAlchemyRecipe, preSelectedTargetSim));
                    
            }

            /// <summary>
            /// Always measures from the actor on the actor's lot, so it works for a recipe with no
            /// potion yet; ThrowRandomDew passes the first curious dew recipe.
            /// </summary>
            public static bool CanUseOnPreSelectedTargetSim(Sim actor, AlchemyRecipe alchemyRecipe, Sim preSelectedTargetSim)
            {
                float maxDistanceSquared = 0;

                Lot lot = actor.LotCurrent;

                if (lot.IsWorldLot)
                    maxDistanceSquared = kMaxDistanceWhenOnWorldLot * kMaxDistanceWhenOnWorldLot;

                GameObject sourceObject = actor;

                return IsPossibleTarget(preSelectedTargetSim, actor, alchemyRecipe, lot, sourceObject, maxDistanceSquared);
            }

            /// <summary>
            /// An invalid potion rejects every target before any recipe data is read.
            /// </summary>
            public static bool IsPossibleTarget(Sim possibleTargetSim, Sim actor, AlchemyPotion potion, Lot lot, GameObject sourceObject, float maxDistanceSquared)
            {
                if (!potion.IsValid) 
               {
                   return false;
               }

               return IsPossibleTarget(possibleTargetSim, actor, potion.mAlchemyRecipe, lot, sourceObject, maxDistanceSquared);
            }

            /// <summary>
            /// Rejects, in this order: null, the actor itself, Sims beyond a set distance limit,
            /// Sims in rabbit-hole posture, sleeping Sims, non-zombies with socials hidden, Sims
            /// with HeartOfGold, Sims the recipe cannot be used on by this actor, and, for curious
            /// dew, Sims flagged IsEP11Bot.
            /// </summary>
            public static bool IsPossibleTarget(Sim possibleTargetSim, Sim actor, AlchemyRecipe alchemyRecipe, Lot lot, GameObject sourceObject, float maxDistanceSquared)
            {
                if (possibleTargetSim == null)
                {
                    return false;
                }

                if (possibleTargetSim == actor)
                {
                    return false;
                }

                // A limit of zero or less means no distance check.
                if (maxDistanceSquared > 0)
                {
                    if (sourceObject.GetDistanceToObjectSquared(possibleTargetSim) > maxDistanceSquared)
                    {
                        return false;
                    }
                }

                if (possibleTargetSim.SimInRabbitHolePosture)
                {
                    return false;
                }

                if (possibleTargetSim.IsSleeping)
                {
                    return false;
                }

                // Zombies stay targetable even when socials are hidden on them.
                if (!possibleTargetSim.SimDescription.ShowSocialsOnSim && !possibleTargetSim.SimDescription.IsZombie)
                {
                    return false;
                }

                if (possibleTargetSim.BuffManager != null)
                {
                    if (possibleTargetSim.BuffManager.HasElement(BuffNames.HeartOfGold))
                    {
                        return false;
                    }
                }

                if (!alchemyRecipe.CanSimConsumeAlchemyRecipe(actor, possibleTargetSim))
                {
                    return false;
                }


                if (alchemyRecipe.Category == AlchemyRecipe.AlchemyRecipeCategory.CuriousDew &&
                    possibleTargetSim.IsEP11Bot)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// A player-directed thrower with no ThrowingSim yet routes to the potion, picks it up
            /// into the inventory and continues from there. An autonomous thrower and the target
            /// instance, which already has ThrowingSim set, go straight to RunCommon.
            /// </summary>
            protected override bool Run()
            {
                if (mThrowingSim == null && !Autonomous)
                {
                    bool routeSucceeded = Actor.RouteToObjectRadialRangeAndCheckInUse(Target, 0.5f, 1);

                    // In-use is checked again after routing; if the potion is now in use, or
                    // TryToAdd fails, Run returns false.
                    if (routeSucceeded && !Target.InUse)
                    {
                        // Plays A bottle in his/her hand animation.
                        Actor.PlaySoloAnimation("A_genericSwipe_pickUp_counter_x");

                        if (Actor.Inventory.TryToAdd(Target))
                        {
                            return RunFromInventory();
                        }
                    }
                }
                else
                {
                    return RunCommon();
                }

                return false;
            }
            protected override bool RunFromInventory()
            {
                return RunCommon();
            }
            /// <summary>
            /// Both instances run this, and a null mThrowingSim marks the thrower's pass. The
            /// thrower validates the target, places the jig, routes, queues the linked target
            /// instance, waits for both routes, then plays the throw and applies effects. The
            /// target instance routes to its side and loops until it is finished.
            /// </summary>
            protected bool RunCommon()
            {
                bool allSucceeded = true;
                // Clears exit reasons left on the actor, so the wait loop and exit checks below
                // only react to reasons raised during this throw.
                this.Actor.ClearExitReasons();

                if (mThrowingSim == null)
                {
                    // This is the original Sim who is throwing the potion at the other Sim
                    mThrower = true;
                    mThrowingSim = this.Actor;

                    //Find target sim from the definition that called this interaction
                    ThrowAtSim.Definition myDef = this.InteractionDefinition as ThrowAtSim.Definition;

                    // ThrowRandomDew and target definitions supply the target Sim directly; a
                    // player throw takes it from the picker selection.
                    if (myDef.mPreSelectedTargetSim != null)
                        mTargetSim = myDef.mPreSelectedTargetSim;
                    else
                        mTargetSim = GetSelectedObject() as Sim;

                    if (mTargetSim == null)
                    {
                        return false;
                    }

                    // Rechecked after routing with the post-route limit measured from the actor,
                    // so a target who has walked too far away is rejected.
                    float maxDistanceSquared = kMaxDistanceFromActorAfterRouting * kMaxDistanceFromActorAfterRouting;

                    GameObject actor = Actor;

                    if (!IsPossibleTarget(mTargetSim, Actor, Target, Actor.LotCurrent, actor, maxDistanceSquared))
                    {
                        if (!Autonomous)
                        {
                            Actor.PlayRouteFailure(mTargetSim.GetThoughtBalloonThumbnailKey());
                        }

                        return false;
                    }

                    mJig = GlobalFunctions.CreateObjectOutOfWorld("throwPotionAt_jig", ProductVersion.BaseGame) as SocialJigTwoPerson;
                    mJig.RegisterParticipants(mTargetSim, Actor);
                    // The jig is made invisible; it only provides the two routing spots.
                    mJig.SetOpacity(0, 0);
                    Vector3 pos = mTargetSim.Position;
                    Vector3 foraward = mTargetSim.ForwardVector;

                    // Searches around the target Sim's position and facing; on failure the jig is
                    // left for Cleanup to destroy.
                    if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref pos, ref foraward))
                    {
                        return false;
                    }

                    mJig.SetPosition(pos);
                    mJig.SetForward(foraward);
                    mJig.AddToWorld();

                    if (!Actor.DoRoute(mJig.RouteToJigB(Actor)))
                    {
                        return false;
                    }
                    mRouteComplete = true;

                    // Target-side definition: ignore in-use, not thrower, preselected target. The
                    // new instance links back to this one and receives the jig, both Sims and
                    // Thrower false before it is pushed to the front of the target's queue.
                    ThrowAtSim.Definition PTAdefinition = new ThrowAtSim.Definition(true, false, mTargetSim);
                    mInstance = PTAdefinition.CreateInstance(Target, mTargetSim, this.GetPriority(), Autonomous, true) as ThrowAtSim;
                    mInstance.LinkedInteractionInstance = this;
                    mInstance.ThrowingSim = this.Actor;
                    mInstance.Jig = mJig;
                    mInstance.TargetSim = mTargetSim;
                    mInstance.Thrower = false;
                    if (!mTargetSim.InteractionQueue.AddNext(mInstance))
                    {
                        return false;
                    }
                }
                else
                {
                    // This is the sim that is getting the potion thrown at them
                    if (!Actor.DoRoute(mJig.RouteToJigA(mTargetSim)))
                    {
                        return false;
                    }
                    mRouteComplete = true;
                }

                // Loops an idle animation on this Sim while the other Sim may still be routing.
                Actor.LoopIdle();

                this.StandardEntry(mThrower);
                this.BeginCommodityUpdates();

                if (mThrower)
                {
                    // Wait until both Sims are ready before playing the animations.
                    while ((mRouteComplete != true || mInstance.RouteComplete != true) && mTargetSim.InteractionQueue.HasInteraction(mInstance) && !Actor.HasExitReason())
                    {
                        // Yields each tick until both routes are done. The loop also ends if the
                        // target instance has left the queue or the thrower got an exit reason;
                        // the check below turns that into a cancel.
                        Simulator.Sleep(0);
                    }

                    // Cancelling the target side here keeps its instance from looping forever in
                    // DoLoop.
                    if (mTargetSim.HasExitReason() || Actor.HasExitReason())
                    {
                        // One of the Sims was interupted or failed thier route to the jig.
                        mTargetSim.AddExitReason(ExitReason.Canceled);
                        this.EndCommodityUpdates(false);
                        StandardExit(mThrower);
                        return false;
                    }

                    if (!Autonomous)
                    {
                        // Player throws take the potion out of the inventory before animating, and
                        // a failure cancels both sides; autonomous throws skip this step.
                        bool alreadyInInventory = Actor.Inventory.TryToRemove(Target);
                        if (!alreadyInInventory)
                        {
                            mTargetSim.AddExitReason(ExitReason.Canceled);
                            this.EndCommodityUpdates(false);
                            StandardExit(mThrower);
                            return false;
                        }
                    }

                    // At this point both sims are set up to "throw-at" so animate them towards each other.
                    this.EnterStateMachine("AlchemyPotionThrowAt", "Enter", "x");
                    this.SetActor("y", mTargetSim);
                    this.SetActor("potionflask", Target);

                    // Set age on both sims so animation is correct.
                    SetParameter("x:Age", Actor.SimDescription.Age);
                    SetParameter("y:Age", mTargetSim.SimDescription.Age);

                    // Event 101 calls ThrowVFXEvent during the throw animation.
                    this.AddSynchronousOneShotScriptEventHandler(101, ThrowVFXEvent);
                    this.AnimateSim("Exit");

                    // Give player effects and determine if successful
                    OccultTypes pre = mTargetSim.OccultManager.CurrentOccultTypes;
                    // The consumption callback and DoDrinkBehavior apply to the target Sim with
                    // the thrower as actor, so cure and zombie events credit the thrower.
                    Target.mAlchemyRecipe.CallConsumptionEffectCallback(Actor, mTargetSim);
                    bool success = Target.DoDrinkBehavior(Actor, mTargetSim, this);

                    if (GameUtils.IsInstalled(Target.mAlchemyRecipe.ConsumptionEffectJazzGraphVersion) &&
                        !string.IsNullOrEmpty(Target.mAlchemyRecipe.ConsumptionEffectJazzGraphName))
                    {
                        // A separate state machine, with the target Sim as actor "x", plays the
                        // recipe's reaction graph while the throw uses its own.
                        mCurrentStateMachine = StateMachineClient.Acquire(InstanceActor, Target.mAlchemyRecipe.ConsumptionEffectJazzGraphName, AnimationPriority.kAPCritical);
                        mCurrentStateMachine.SetActor("x", mTargetSim);
                        mCurrentStateMachine.EnterState("x", "Enter");
                        mCurrentStateMachine.SetParameter("x:Age", mTargetSim.SimDescription.Age);
                        mCurrentStateMachine.SetParameter("ProductVersion", Target.mAlchemyRecipe.ConsumptionEffectJazzGraphVersion);
                        mCurrentStateMachine.RequestState("x", "Exit");
                    }

                    // Send events and notifications to player
                    SpellcraftSkill spellcraftSkill = Actor.SkillManager.GetElement(SkillNames.Spellcraft) as SpellcraftSkill;
                    if (spellcraftSkill != null)
                        spellcraftSkill.OnThrowPotionAtOthers(Target.mAlchemyRecipe, mTargetSim);

                    // Dew throws send only kUsedDew with the target as the other Sim; other
                    // potions send kUseAlchemyObject with the target's pre-throw occults.
                    if (Target.mAlchemyRecipe.Category == AlchemyRecipe.AlchemyRecipeCategory.CuriousDew)
                    {
                        AlchemyObjectEvent evt = new AlchemyObjectEvent(EventTypeId.kUsedDew, Actor, mTargetSim, Target.RecipeKey);
                        EventTracker.SendEvent(evt);
                    }
                    else
                    {
                        EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kUseAlchemyObject, Actor, mTargetSim, Target.RecipeKey, 1, Target.mIsMixedDrink, success, (uint)pre));
                    }

                    // The success notification names both Sims through LocalizeEffectThrowAtTNS;
                    // failure effects and text are placed on the target Sim.
                    if (success)
                    {
                        string successString = Target.mAlchemyRecipe.LocalizeEffectThrowAtTNS(Actor, mTargetSim);
                        if (!string.IsNullOrEmpty(successString))
                        {
                            Actor.ShowTNSIfSelectable(successString, StyledNotification.NotificationStyle.kSystemMessage, Target.ObjectId, mTargetSim.ObjectId);
                        }
                    }
                    else
                    {
                        // Play a fail vfx
                        if (!string.IsNullOrEmpty(Target.mAlchemyRecipe.FailureVFXName))
                        {
                            VisualEffect.FireOneShotEffect(Target.mAlchemyRecipe.FailureVFXName, mTargetSim, Sim.FXJoints.Pelvis);
                        }

                        string failString = Target.mAlchemyRecipe.LocalizeFailureEffectTNS(mTargetSim);
                        if (!string.IsNullOrEmpty(failString))
                        {
                            Actor.ShowTNSIfSelectable(failString, StyledNotification.NotificationStyle.kSystemMessage, Target.ObjectId, mTargetSim.ObjectId);
                        }
                    }

                    // Finishing the target instance releases it from its DoLoop.
                    mTargetSim.AddExitReason(ExitReason.Finished);
                }
                else
                {
                    // Wait until the Sim who threw the potion is finished with this autonomous interaction
                    CancellableByPlayer = false;
                    // The player cannot cancel the target side, which waits here until the thrower
                    // adds an exit reason.
                    allSucceeded = DoLoop(ExitReason.Default);
                }

                // Only the thrower adjusts the relationship and destroys the potion; the target
                // instance just ends.
                if (allSucceeded && mThrower)
                {
                    mTargetSim.AddExitReason(ExitReason.Finished);

                    // Adjust relationship for incoming potion
                    Relationship myRelationshipToThem = Relationship.Get(Actor, mTargetSim, true);
                    // Example: a BenefitValue of -10 with an Alchemists Anonymous harmful
                    // multiplier of 0.5 changes liking by -5, while a value of 0 changes nothing.
                    float potionLTR = Target.mAlchemyRecipe.BenefitValue;
                    SpellcraftSkill spellcraftSkill = Actor.SkillManager.GetElement(SkillNames.Spellcraft) as SpellcraftSkill;
                    if (spellcraftSkill != null && spellcraftSkill.IsAlchemistsAnonymous() == true)
                    {
                        float multiplier = 1.0f;
                        if (potionLTR < 0)
                        {
                            multiplier = spellcraftSkill.GetAlchemistsAnonymousHarmfulPotionLTRMultiplier();
                        }
                        else
                        {
                            multiplier = spellcraftSkill.GetAlchemistsAnonymousBeneficialPotionLTRMultiplier();
                        }
                        potionLTR = potionLTR * multiplier;
                    }

                    if (potionLTR != 0)
                    {
                        myRelationshipToThem.LTR.UpdateLikingAndShowLikingVFX(potionLTR, mThrowingSim, mTargetSim);
                    }

                    // The potion is destroyed only on this successful thrower path.
                    DestroyObject(Target);
                }

                this.EndCommodityUpdates(allSucceeded);
                StandardExit(mThrower);

                return allSucceeded;
            }

            /// <summary>
            /// Each instance destroys the jig it holds and clears its field before the base
            /// cleanup.
            /// </summary>
            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }

                base.Cleanup();
            }
            public override bool OnLoadFixup()
            {
                if (base.OnLoadFixup() && (Target != null) && Target.IsValid)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Interaction on another Sim that makes a random curious dew, throws it by running
        /// ThrowAtSim inline, and then plays laugh or anger reactions.
        /// </summary>
        public sealed class ThrowRandomDew : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Having any one trait in this list makes the hit Sim play the angry reaction instead
            /// of laughing.
            /// </summary>
            [Tunable, TunableComment("Range:  TraitNames[]  Description:  A Sim that has one of the Traits in this list will get angry when hit with a Curious Dew Potion autonomously")]
            private static TraitNames[] kAngryReactionTraits = new TraitNames[] { TraitNames.Grumpy, TraitNames.MeanSpirited };

            /// <summary>
            /// Each name is passed to CreatePotion; a name without a matching recipe makes
            /// CreatePotion return null, and the interaction then fails.
            /// </summary>
            [Tunable, TunableComment("Range:  string[]  Description:  List of CuriousDew alchemy recipes that will be used to randomly create a Curious Dew object to throw at another Sim autonomously")]
            private static string[] kCuriousDewNames = new string[] { "PinkDew", "RedDew", "OrangeDew", "YellowDew", "GreenDew", "BlueDew", "PurpleDew", "LightBlueDew", "BlackDew", "ClearDew", "RainbowDew" };

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, Sim, ThrowRandomDew>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a == target)
                    {
                        return false;
                    }

                    // The test checks targeting against the first dew recipe only; Run later picks
                    // a random dew from kCuriousDewNames.
                    AlchemyRecipe curiousDewRecipe = AlchemyRecipe.GetFirstCuriousDewRecipe();

                    if (curiousDewRecipe == null)
                    {
                        return false;
                    }

                    if (!AlchemyPotion.ThrowAtSim.CanUseOnPreSelectedTargetSim(a, curiousDewRecipe, target))
                    {
                        return false;
                    }

                    return true;
                }
            }

            /// <summary>
            /// The dew created by Run; Cleanup destroys it unless the throw already has.
            /// </summary>
            private AlchemyPotion mPotion;

            protected override bool Run()
            {
                this.StandardEntry();
                this.BeginCommodityUpdates();

                bool success = false;

                // Randomly select which curious dew should be used
                string curiousDewName = RandomUtil.GetRandomObjectFromList(kCuriousDewNames);
                // Created with no creator (id 0), not as a mixed drink, and with its idle effect
                // allowed.
                mPotion = AlchemyPotion.CreatePotion(curiousDewName, false, 0, false);
                if (mPotion != null)
                {
                    // Throw curious dew at target sim
                    ThrowAtSim.Definition myDef = new ThrowAtSim.Definition(false, true, Target);
                    // Created for the same actor with this interaction's priority and autonomy,
                    // then run inline rather than queued. With Autonomous set, ThrowAtSim.Run
                    // skips picking the dew up and goes to RunCommon.
                    ThrowAtSim curiousDewThrow = myDef.CreateInstance(mPotion, Actor, this.GetPriority(), Autonomous, true) as ThrowAtSim;
                    success = curiousDewThrow.RunInteraction();

                    if (success)
                    {
                        bool grumpy = false;
                        foreach (TraitNames trait in kAngryReactionTraits)
                        {
                            if (Target.HasTrait(trait))
                            {
                                grumpy = true;
                                break;
                            }
                        }

                        // Both reactions use RequiredNPCBehavior priority and play after the
                        // interaction.
                        InteractionPriority laughPriority = new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior);

                        // Have both sims play their reaction to the event
                        Actor.PlayReaction(ReactionTypes.PointLaugh, laughPriority, Target, ThoughtBalloons.ThoughtBalloonAxis.kNeutral, ReactionSpeed.AfterInteraction);

                        if (grumpy)
                        {
                            Target.PlayReaction(ReactionTypes.Angry, laughPriority, Actor, ThoughtBalloons.ThoughtBalloonAxis.kDislike, ReactionSpeed.AfterInteraction);
                        }
                        else
                        {
                            Target.PlayReaction(ReactionTypes.LaughAt, laughPriority, Target, ThoughtBalloons.ThoughtBalloonAxis.kNeutral, ReactionSpeed.AfterInteraction);
                        }

                    }
                }

                this.EndCommodityUpdates(success);
                this.StandardExit();

                return success;
            }

            public override void Cleanup()
            {
                // Covers failed throws; a successful throw has already destroyed the dew through
                // ThrowAtSim.
                if (mPotion != null && !mPotion.HasBeenDestroyed)
                {
                    mPotion.Destroy();
                    mPotion = null;
                }

                base.Cleanup();
            }
        }

        /// <summary>
        /// A Sim blows a bubble with a curious dew. An invisible EP11 jig is placed near the Sim,
        /// the Sim routes to its slot, and one of four bubble outcomes is chosen at random.
        /// Animation events attach effects to a bubble prop, and Cleanup decides whether the dew is
        /// used up or goes back to the inventory.
        /// </summary>
        private sealed class BlowDewBubble : Interaction<Sim, AlchemyPotion>
        {
            /// <summary>
            /// The three chances are cumulative thresholds on a roll out of 100; whatever is left
            /// goes to the trap outcome, 25 with these values.
            /// </summary>
            [Tunable, TunableComment("Percent chance, out of 100, that the Sim will release the bubble and watch it float into the air")]
            private static float kChanceOfFloatingBubble = 25;
            [Tunable, TunableComment("Percent chance, out of 100, that the bubble will pop in the Sim's face")]
            private static float kChanceOfExplodingBubble = 25;
            [Tunable, TunableComment("Percent chance, out of 100, that the bubble will lift the Sim off the ground. If none of these three fire, then the Sim will be encompassed in a giant bubble.")]
            private static float kChanceOfFlyingBubble = 25;

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, AlchemyPotion, BlowDewBubble>
            {
                protected override bool Test(Sim a, AlchemyPotion target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // There is no autonomy or consumption check; any unused, non-mixed curious dew
                    // qualifies.
                    if (!target.mIsMixedDrink && !target.InUse && target.IsCuriousDew)
                    {
                       return true;
                    }

                    return false;
                }
            }

            private IGameObject mBubbleProp = null;
            private VisualEffect mBubbleVfx = null;
            private VisualEffect mBubbleVfx2 = null;
            private GameObject mJig = null;

            /// <summary>
            /// Becomes true only when the animation is about to start; until then Cleanup returns
            /// the dew to the inventory.
            /// </summary>
            private bool mDewWasConsumed = false;

            protected override bool Run()
            {
                bool routeSucceeded = Actor.RouteToObjectRadialRangeAndCheckInUse(Target, 0.5f, 1);
                if (routeSucceeded)
                {
                    // Plays A bottle in his/her hand animation.
                    Actor.PlaySoloAnimation("A_genericSwipe_pickUp_counter_x");
                    Target.SetPosition(Vector3.OutOfWorld);

                    return RunCommon();
                }

                return false;
            }
            protected override bool RunFromInventory()
            {
                if (!Actor.Inventory.TryToRemove(Target))
                    return false;

                return RunCommon();
            }
            private bool RunCommon()
            {
                mJig = GlobalFunctions.CreateObjectOutOfWorld("dewFightSmall_jig", ProductVersion.EP11) as GameObject;
                if (mJig == null)
                    return false;

                // forward starts as the Sim's position and pos as its facing; after
                // FindGoodLocationNearby adjusts them, forward becomes the jig's position and pos
                // its facing.
                Vector3 forward = Actor.Position;
                Vector3 pos = Actor.ForwardVector;

                bool result = GlobalFunctions.FindGoodLocationNearby(mJig, ref forward, ref pos, 0, GlobalFunctions.FindGoodLocationStrategies.All, FindGoodLocationBooleans.INTERSECT_OBJECTS
                                                                                                                                                | FindGoodLocationBooleans.INTERSECT_PORTAL
                                                                                                                                                | FindGoodLocationBooleans.INTERSECT_FOUNDATION);
                // With no spot found, a route failure is shown and the interaction ends; Cleanup
                // then destroys the jig and returns the dew.
                if (!result)
                {
                    Actor.PlayRouteFailure();
                    return false;
                }

                mJig.SetPosition(forward);
                mJig.SetForward(pos);
                mJig.SetOpacity(0, 0);
                mJig.AddToWorld();

                Route route = Actor.CreateRoute();
                // The jig itself is ignored as an obstacle so the Sim can route onto its slot.
                route.AddObjectToIgnoreForRoute(mJig.ObjectId);
                RoutePlanResult planResult = route.PlanToSlot(mJig, Slot.RoutingSlot_0);
                // If the route cannot be planned, the Sim turns to face the jig and shows a route
                // failure.
                if (!planResult.Succeeded())
                {
                    Actor.RouteTurnToFace(mJig.Position);
                    Actor.PlayRouteFailure();
                    return false;
                }

                result = Actor.DoRoute(route);
                if (!result)
                    return false;

                this.StandardEntry();
                this.BeginCommodityUpdates();

                // Animate Sim
                this.AcquireStateMachine("AlchemyPotion");
                this.SetActor("x", Actor);
                this.SetActor("potionFlask", Target);

                // The bubble prop is created at the Sim and bound as the bubble actor; both bubble
                // effects attach to its first effect joint.
                mBubbleProp = GlobalFunctions.CreateObject("accessoryDewBubbleBind", ProductVersion.EP11, Actor.Position, Actor.Level, Actor.ForwardVector, null) as IGameObject;
                this.SetActor("bubble", mBubbleProp);

                this.SetParameter("Age", Actor.SimDescription.Age);
                this.SetParameter("ProductVersion", ProductVersion.EP11);
                // Events 101 and 102 start and stop the main bubble effect. From 103 on, each odd
                // id starts a reaction effect and the following even id stops it.
                this.AddOneShotScriptEventHandler(101, StartVFX);
                this.AddOneShotScriptEventHandler(102, StopVFX);
                this.AddOneShotScriptEventHandler(103, StartReactionVFX);
                this.AddOneShotScriptEventHandler(104, StopReactionVFX);
                this.AddOneShotScriptEventHandler(105, StartReactionVFX);
                this.AddOneShotScriptEventHandler(106, StopReactionVFX);
                this.AddOneShotScriptEventHandler(107, StartReactionVFX);
                this.AddOneShotScriptEventHandler(108, StopReactionVFX);
                this.AddOneShotScriptEventHandler(109, StartReactionVFX);
                this.AddOneShotScriptEventHandler(110, StopReactionVFX);

                // From here on the dew counts as used, so Cleanup destroys it even if the
                // animation is interrupted.
                mDewWasConsumed = true;

                this.EnterState("x", "EnterPotion");

                // Example with all three chances at 25: a roll of 10 floats away, 30 explodes, 60
                // lifts the Sim, and 80 traps the Sim in the bubble.
                float chance = RandomUtil.GetFloat(100);
                if (chance < kChanceOfFloatingBubble)
                    this.AnimateSim("BlowFloatingBubbleExit");
                else if (chance < (kChanceOfFloatingBubble + kChanceOfExplodingBubble))
                    this.AnimateSim("BlowExplodingBubbleExit");
                else if (chance < (kChanceOfFloatingBubble + kChanceOfExplodingBubble + kChanceOfFlyingBubble))
                    this.AnimateSim("BlowBubbleFlightExit");
                else
                    this.AnimateSim("BlowBubbleTrapExit");

                this.EndCommodityUpdates(true);
                this.StandardExit();

                return true;
            }
            /// <summary>
            /// Releases both effects, the prop and the jig, then detaches the dew and either
            /// destroys it or puts it back in the actor's inventory, depending on mDewWasConsumed.
            /// </summary>
            public override void Cleanup()
            {
                if (mBubbleVfx != null)
                {
                    mBubbleVfx.Dispose();
                    mBubbleVfx = null;
                }
                if (mBubbleVfx2 != null)
                {
                    mBubbleVfx2.Dispose();
                    mBubbleVfx2 = null;
                }

                if (mBubbleProp != null)
                {
                    mBubbleProp.Destroy();
                    mBubbleProp = null;
                }

                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }

                if (Target != null && !Target.HasBeenDestroyed)
                {
                    // The dew is detached and its bind pose reset before it is destroyed or
                    // returned to the inventory.
                    Target.UnParent();
                    Target.ResetBindPoseWithRotation();
                    
                    if (mDewWasConsumed)
                        DestroyObject(Target);
                    else
                        Actor.Inventory.TryToAdd(Target);
                }

                base.Cleanup();
            }
            public override bool OnLoadFixup()
            {
                if (base.OnLoadFixup() && (Target != null) && Target.IsValid)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Reads mBubbleProp, so the prop must exist before the state machine raises event 101.
            /// </summary>
            private void StartVFX(StateMachineClient smc, IEvent evt)
            {
                mBubbleVfx = VisualEffect.Create("ep11dewBubble_main");
                mBubbleVfx.ParentTo(mBubbleProp, Slot.FXJoint_0);
                SetVFXColor(mBubbleVfx);
                mBubbleVfx.Start();
            }
            private void StopVFX(StateMachineClient smc, IEvent evt)
            {
                if (mBubbleVfx != null)
                {
                    mBubbleVfx.Stop();
                }
            }
            /// <summary>
            /// Event 103, and any id not listed, uses the first reaction effect; 105, 107 and 109
            /// pick the second to fourth. mBubbleVfx2 holds only the latest reaction effect.
            /// </summary>
            private void StartReactionVFX(StateMachineClient smc, IEvent evt)
            {
                string name = "ep11dewBubbleR1_main";
                switch (evt.EventId)
                {
                    case 105: name = "ep11dewBubbleR2_main"; break;
                    case 107: name = "ep11dewBubbleR3_main"; break;
                    case 109: name = "ep11dewBubbleR4_main"; break;
                }
                mBubbleVfx2 = VisualEffect.Create(name);
                mBubbleVfx2.ParentTo(mBubbleProp, Slot.FXJoint_0);
                SetVFXColor(mBubbleVfx2);
                mBubbleVfx2.Start();
            }
            private void StopReactionVFX(StateMachineClient smc, IEvent evt)
            {
                if (mBubbleVfx2 != null)
                {
                    mBubbleVfx2.Stop();
                }
            }
            /// <summary>
            /// Tints by recipe key: ClearDew uses white, RainbowDew a random color on each call,
            /// and keys not listed leave the effect's color as created.
            /// </summary>
            private void SetVFXColor(VisualEffect vfx)
            {
                switch (Target.RecipeKey)
                {
                    case "PinkDew":
                        vfx.SetEffectColorScale(CompositorUtil.ColorToVector3((Color)Color.Preset.Pink));
                        break;
                    case "RedDew":
                        vfx.SetEffectColorScale(CompositorUtil.ColorToVector3((Color)Color.Preset.Red));
                        break;
                    case "OrangeDew":
                        vfx.SetEffectColorScale(CompositorUtil.ColorToVector3((Color)Color.Preset.Orange));
                        break;
                    case "YellowDew":
                        vfx.SetEffectColorScale(CompositorUtil.ColorToVector3((Color)Color.Preset.Yellow));
                        break;
                    case "GreenDew":
                        vfx.SetEffectColorScale(CompositorUtil.ColorToVector3((Color)Color.Preset.Green));
                        break;
                    case "BlueDew":
                        vfx.SetEffectColorScale(CompositorUtil.ColorToVector3((Color)Color.Preset.Blue));
                        break;
                    case "PurpleDew":
                        vfx.SetEffectColorScale(CompositorUtil.ColorToVector3((Color)Color.Preset.Purple));
                        break;
                    case "LightBlueDew":
                        vfx.SetEffectColorScale(CompositorUtil.ColorToVector3((Color)Color.Preset.LightBlue));
                        break;
                    case "BlackDew":
                        vfx.SetEffectColorScale(CompositorUtil.ColorToVector3((Color)Color.Preset.Black));
                        break;
                    case "ClearDew":
                        vfx.SetEffectColorScale(CompositorUtil.ColorToVector3((Color)Color.Preset.White));
                        break;
                    case "RainbowDew":
                        vfx.SetEffectColorScale(new Vector3(RandomUtil.GetFloat(1), RandomUtil.GetFloat(1), RandomUtil.GetFloat(1)));
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the online gifting wizard for a valid, non-mixed, base-game potion while online
        /// and logged in; this interaction neither removes nor destroys the potion.
        /// </summary>
        private sealed class SendGiftOnline : Interaction<Sim, AlchemyPotion>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, AlchemyPotion, SendGiftOnline>, IOnlineInteraction
            {
                protected override bool Test(Sim a, AlchemyPotion target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only recipes whose RequiredDataVersion is BaseGame can be gifted.
                    if (!target.mIsMixedDrink &&
                        target.IsValid &&
                        target.mAlchemyRecipe.RequiredDataVersion == ProductVersion.BaseGame &&
                        OnlineFeatures.IsConnectedToInternet() &&
                        SocialFeatures.Accounts.IsLoggedIn())
                    {
                        return true;
                    }

                    return false;
                }
            }

            protected override bool Run()
            {
                // Both entry points pass identical data: the object's id, name, instance name,
                // thumbnail and resource key, the recipe's RequiredCodeVersion and the GetData
                // payload.
                Responder.Instance.OnlineGiftingWizardModel.LaunchWizard(new OnlineGiftingObject(Target.ObjectId, Target.GetLocalizedName(), Target.ObjectInstanceName, Target.GetThumbnailKey(), Target.GetResourceKey(), AlchemyRecipe.GetAlchemyRecipe(Target.RecipeKey).RequiredCodeVersion, GetData(), false));

                return true;
            }
            protected override bool RunFromInventory()
            {
                Responder.Instance.OnlineGiftingWizardModel.LaunchWizard(new OnlineGiftingObject(Target.ObjectId, Target.GetLocalizedName(), Target.ObjectInstanceName, Target.GetThumbnailKey(), Target.GetResourceKey(), AlchemyRecipe.GetAlchemyRecipe(Target.RecipeKey).RequiredCodeVersion, GetData(), false));

                return true;
            }
            /// <summary>
            /// Payload for the three potion object instances: the gift type key, the recipe key and
            /// the mixed flag joined by "/", for example the key followed by "/CurePotion/False".
            /// Any other instance name gives an empty string.
            /// </summary>
            private string GetData()
            {
                string data = string.Empty;

                switch (Target.ObjectInstanceName)
                {
                    case "alchemyPotionSquare":
                    case "alchemyPotionRound":
                    case "alchemyPotionSpecial":
                        {
                            data = OnlineGiftTypeKey.AlchemyObject + "/";
                            data = data + Target.RecipeKey + "/";
                            data += Target.mIsMixedDrink.ToString();
                            return data;
                        }
                }

                return data;
            }
        }
        #endregion

        #region Debugging
        /// <summary>
        /// Debug interaction under "Skills..." that fills the Sim's own inventory with one potion
        /// of every potion recipe and every curious dew recipe.
        /// </summary>
        public sealed class DEBUG_GetAllAlchemyPotions : ImmediateInteraction<Sim, Sim>
        {
            [DoesntRequireTuning]
            public sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_GetAllAlchemyPotions>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "DEBUG - Get All Alchemy Potions";
                }
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Skills..." };
                }
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only offered when the Sim targets itself.
                    return (a == target);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                List<AlchemyRecipe> potionList = AlchemyRecipe.GetAllPotionRecipes();
                GivePotions(potionList);

                List<AlchemyRecipe> dewList = AlchemyRecipe.GetAllCuriousDewRecipes();
                GivePotions(dewList);

                return true;
            }

            /// <summary>
            /// Each potion is created with the actor as creator and its idle effect allowed; failed
            /// creations are skipped, and the result of TryToAdd is not checked.
            /// </summary>
            private void GivePotions(List<AlchemyRecipe> alchemyRecipes)
            {
                foreach (AlchemyRecipe alchemyRecipe in alchemyRecipes)
                {
                    AlchemyPotion potion = AlchemyPotion.CreatePotion(alchemyRecipe, false, Actor.SimDescription.SimDescriptionId);
                    if (potion != null)
                    {
                        Actor.Inventory.TryToAdd(potion);
                    }
                }
            }
        }
        #endregion
    }
}
