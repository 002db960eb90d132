/*
 * Supports a wand spell cast at a game object: its menu entry and availability test, random item
 * creation, wand-tip effects and cleanup. The Definition offers the spell only to sims with the
 * witch trait who have a wand and enough Spellcasting skill, and only on targets with nothing in
 * the wand storage slot. PreCreateObject rolls one new object. It comes either from a fixed set of
 * special stones and ingredients or from a broad category such as any rock, gem or metal, a
 * plantable, an ingredient or a terrarium insect. Animation event handlers attach effects to the
 * wand tip, and the epic-failure handler also poofs the target and fades it out. Cleanup then
 * returns the wand and disposes whatever effects those handlers stored.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Fishing;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Insect;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Pools;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public abstract partial class MagicWand : GameObject, ICarryable, IBaseCarryable, ICarryableUseGenericSwipe, IPlaceableObject, IHasRouteRadius, INonPurgeableFromNPCInventory, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
    {
        public sealed partial class CastConvert : Interaction<Sim, GameObject>
        {
            ////////////////////////////////////////////////////////////////////////////
            #region Tunables
            /// <summary>
            /// Amount that this spell drains from motives.  Range: 0-200
            /// </summary>
            [Tunable] [TunableComment("Amount that this spell drains from motives.  Range: 0-200")]
            private static float kMotiveDrain = 10;

            /// <summary>
            /// The radius to route to before casting the spell. 0.0+
            /// </summary>
            [TunableComment("The radius to route to before casting the spell. 0.0+")]
            [Tunable]
            private static float kRoutingDistance = 2;

            /// <summary>
            /// Range 0-100.  This percent of the time, we will force an EP7 item.  Otherwise
            /// you have an equal chance of getting any Seed, Ingredient (includes Fish), Rock, Gem, or Metal
            /// </summary>
            [Tunable]
            [TunableComment("Range 0-100.  This percent of the time, we will force an EP7 item.  Otherwise you have an equal chance of getting any Seed, Ingredient (includes Fish), Rock, Gem, or Metal")]
            private static float kExtraChanceOfEP7Item = 20.0f;

            /// <summary>
            /// Indexed by skill level 0 through 10, so it holds eleven entries. Level 0 allows 0,
            /// level 5 allows 400, and level 10 uses int.MaxValue, which no int value can exceed.
            /// </summary>
            [TunableComment("Max Value of a converted object that can be created per level {0-10}.")]
            [Tunable]
            static int[] kMaxConversionValue = { 0, 100, 150, 200, 300, 400, 500, 600, 800, 1000, int.MaxValue };

            /// <summary>
            /// The single shared definition instance through which this interaction is offered.
            /// </summary>
            public static readonly InteractionDefinition Singleton =
                new Definition();
            /// <summary>
            /// Supplies the menu path, the availability test and the trait-style icons for the
            /// spell.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, GameObject, CastConvert>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                /// <summary>
                /// Returns one localized entry ending in an ellipsis, so the spell is listed under
                /// a cast-spell submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
                    {
                        MagicWand.LocalizeString(isFemale, "CastSpell", new object[0]) + Localization.Ellipsis
                    };
                }

                /// <summary>
                /// Any failing check returns false without setting a greyed-out tooltip, so the
                /// option is simply not offered.
                /// </summary>
                protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!actor.HasTrait(TraitNames.WitchHiddenTrait))
                        return false;
                    if (!HasWand(actor))
                        return false;
                    // The required level is the entry at index 11 of kSpellLevels, compared
                    // against the actor's current Spellcasting level.
                    if (actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < kSpellLevels[11])
                        return false;
                    // A target already holding something in the wand storage slot is excluded.
                    if (target.GetContainedObject(MagicWand.kWandStoragePointSlot) != null)
                        return false;
                    return true;
                }

                /// <summary>
                /// Marks the menu entry as trait-type, so it is drawn with the icons returned
                /// below.
                /// </summary>
                public InteractionVisualTypes GetVisualType
                {
                    get
                    {
                        return InteractionVisualTypes.Trait;
                    }
                }

                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    // Both icon methods return the same PNG key from the ProductVersion.EP7
                    // resource group, so the menu icon and the path icon match.
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }

                public ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }

            /// <summary>
            /// Returns the created object, or null if the rolled number matches no case. Each
            /// matched case builds one object. Space rocks are the exception: they are rejected and
            /// destroyed before a replacement is made.
            /// </summary>
            IGameObject PreCreateObject()
            {
                IGameObject obj = null;
                // Rarity, quality and disclosure are rolled up front even though only some cases
                // use them. A Common rarity hides the plantable's identity; any other rarity
                // exposes it.
                PlantRarity rarity = (PlantRarity)RandomUtil.GetInt(0, 3);
                // Quality is taken from the enum values numbered 4 through 9. It is passed to the
                // plantable and to the ingredient cases that accept a quality.
                Quality quality = (Quality)RandomUtil.GetInt(4, 9);
                PlayerDisclosure isDiscovered = (rarity == PlantRarity.Common) ? PlayerDisclosure.Hidden : PlayerDisclosure.Exposed;
                // With the tunable at 20, about one call in five takes this branch; the rest fall
                // through to the broad categories below.
                if(RandomUtil.RandomChance(MagicWand.CastConvert.kExtraChanceOfEP7Item))
                {
                    // The switch covers cases 0 through 16. Cases 0 to 2 are three named stones,
                    // and cases 3 to 9 are seven ingredients created with quality, one flag pair
                    // and Exposed. Cases 10 to 12 are three ingredients built from data alone, and
                    // cases 13 to 16 are four ingredients created with quality and the opposite
                    // flag pair.
                    int num = RandomUtil.GetInt(16);
                    switch (num)
                    {
                        case 0:
                            obj = RockGemMetalBase.Make(RockGemMetal.Bloodstone, true);
                            break;
                        case 1:
                            obj = RockGemMetalBase.Make(RockGemMetal.Sunstone, true);
                            break;
                        case 2:
                            obj = RockGemMetalBase.Make(RockGemMetal.Moonstone, true);
                            break;
                        case 3:
                            obj = Ingredient.Create(IngredientData.NameToDataMap["Truffles"], quality, false, true, PlayerDisclosure.Exposed);
                            break;
                        case 4:
                            obj = Ingredient.Create(IngredientData.NameToDataMap["White Caps"], quality, false, true, PlayerDisclosure.Exposed);
                            break;
                        case 5:
                            obj = Ingredient.Create(IngredientData.NameToDataMap["Porcinis"], quality, false, true, PlayerDisclosure.Exposed);
                            break;
                        case 6:
                            obj = Ingredient.Create(IngredientData.NameToDataMap["Glow Orbs"], quality, false, true, PlayerDisclosure.Exposed);
                            break;
                        case 7:
                            obj = Ingredient.Create(IngredientData.NameToDataMap["Spotlight Mushrooms"], quality, false, true, PlayerDisclosure.Exposed);
                            break;
                        case 8:
                            obj = Ingredient.Create(IngredientData.NameToDataMap["Red Toadstools"], quality, false, true, PlayerDisclosure.Exposed);
                            break;
                        case 9:
                            obj = Ingredient.Create(IngredientData.NameToDataMap["Mycenas"], quality, false, true, PlayerDisclosure.Exposed);
                            break;
                        case 10:
                            // These three use the data-only overload, so they get neither the
                            // rolled quality nor an explicit disclosure.
                            obj = Ingredient.Create(IngredientData.NameToDataMap["Toad"]);
                            break;
                        case 11:
                            obj = Ingredient.Create(IngredientData.NameToDataMap["LuminousSalamander"]);
                            break;
                        case 12:
                            obj = Ingredient.Create(IngredientData.NameToDataMap["FairyDamsel"]);
                            break;
                        case 13:
                            obj = Ingredient.Create(IngredientData.NameToDataMap["Mandrake"], quality, true, false, PlayerDisclosure.Exposed);
                            break;
                        case 14:
                            obj = Ingredient.Create(IngredientData.NameToDataMap["Red Valerian"], quality, true, false, PlayerDisclosure.Exposed);
                            break;
                        case 15:
                            // Wolfsbane and Ghost Chili are created Concealed, unlike the Exposed
                            // ingredients above them.
                            obj = Ingredient.Create(IngredientData.NameToDataMap["Wolfsbane"], quality, true, false, PlayerDisclosure.Concealed);
                            break;
                        case 16:
                            obj = Ingredient.Create(IngredientData.NameToDataMap["Ghost Chili"], quality, true, false, PlayerDisclosure.Concealed);
                            break;
                    }
                }
                else
                {
                    // Chooses among four broad categories in cases 0 to 3: a random rock, gem or
                    // metal; a random plantable; a non-plant ingredient; or a terrarium insect.
                    int num = RandomUtil.GetInt(3);
                    switch (num)
                    {
                        case 0:
                            obj = RockGemMetalBase.MakeRandomRockGemOrMetal();
                            {
                                var elementGuid = (obj as RockGemMetalBase).Guid;
                                // Space rocks of medium or large size are rerolled until some
                                // other kind comes up. Each rejected object is destroyed first, so
                                // no stray object remains.
                                while (elementGuid == RockGemMetal.SpaceRockMedium || 
                                    elementGuid == RockGemMetal.SpaceRockLarge)
                                {
                                    obj.Destroy();
                                    obj = RockGemMetalBase.MakeRandomRockGemOrMetal();
                                    elementGuid = (obj as RockGemMetalBase).Guid;
                                }
                            }
                            break;
                        case 1:
                            // The only case that uses the rarity, quality and disclosure rolled at
                            // the top.
                            obj = PlantHelper.CreateRandomPlantable(rarity, quality, true, false, isDiscovered);
                            break;
                        case 2:
                            List<IngredientData> ingredients = new List<IngredientData>(IngredientData.IngredientDataList.Count);
                            foreach (IngredientData data in IngredientData.IngredientDataList)
                            {
                                // Keeps only concrete ingredients that are base game or whose
                                // required pack is installed, that have no plant name and that
                                // have a model name. This keeps the pick to ingredients that can
                                // be built as standalone objects.
                                if (!data.IsAbstract && (data.RequiredDataVersion == ProductVersion.BaseGame || GameUtils.IsInstalled(data.RequiredDataVersion))
                                    && string.IsNullOrEmpty(data.PlantName) && !string.IsNullOrEmpty(data.ModelName))
                                {
                                    ingredients.Add(data);
                                }
                            }
                            obj = Ingredient.Create(RandomUtil.GetRandomObjectFromList(ingredients));
                            break;
                        case 3:
                            // Twenty candidates: ten butterfly types and ten beetle types.
                            InsectType[] butterflyTypes = {
                                                              InsectType.ButterflyMoth,
                                                              InsectType.ButterflyMonarch,
                                                              InsectType.ButterflyGold,
                                                              InsectType.ButterflyRed,
                                                              InsectType.ButterflyBlue,
                                                              InsectType.ButterflyGreen,
                                                              InsectType.ButterflyPurple,
                                                              InsectType.ButterflySilver,
                                                              InsectType.ButterflyZebra,
                                                              InsectType.ButterflyKite,
                                                              InsectType.BeetleLady,
                                                              InsectType.BeetleCockroach,
                                                              InsectType.BeetleJapanese,
                                                              InsectType.BeetleWater,
                                                              InsectType.BeetleLight,
                                                              InsectType.BeetleRhino,
                                                              InsectType.BeetleStag,
                                                              InsectType.BeetleSpotted,
                                                              InsectType.BeetleTrilobite,
                                                              InsectType.BeetleRainbow
                                                          };
                            InsectInitParameters insectinit = new InsectInitParameters(RandomUtil.GetRandomObjectFromList(butterflyTypes));
                            // The insect is created as a terrarium object, with the chosen type
                            // passed in its init parameters.
                            obj = GlobalFunctions.CreateObject("TerrariumInsect", Vector3.Origin, 0, Vector3.UnitZ, null, insectinit);
                            ITerrarium terrar = obj as ITerrarium;
                            if (terrar != null)
                            {
                                // The effect starts only when the created object really is a
                                // terrarium; otherwise the object is returned as is.
                                terrar.StartVfx();
                            }
                            break;
                    }
                }
                return obj;
            }

            #endregion
            ////////////////////////////////////////////////////////////////////////////
            #region Functions

            private void OnSpellEpicFailure()
            {
                // Kept in mPoofEffect so Cleanup can stop and dispose it after the interaction
                // ends.
                mPoofEffect = VisualEffect.Create("ep7WandConversionObjectFail_main");
                mPoofEffect.SetPosAndOrient(Target.Position, Target.ForwardVector, Vector3.UnitY);
                mPoofEffect.Start();
                // Runs right after the poof effect starts, so the target fades out underneath it.
                Target.FadeOut(true, true);
            }
            #endregion
            ////////////////////////////////////////////////////////////////////////////
            #region Animation Event Handlers

            private void ShowSuccessVfx(StateMachineClient sender, IEvent evt)
            {
                // Each handler stores its effect in mSpellEffect and parents it to the wand's tip
                // slot, so the effect follows the wand while it animates.
                mSpellEffect = VisualEffect.Create("ep7WandConversion_main");
                mSpellEffect.ParentTo(mWand, MagicWand.kTipOfWandSlot);
                mSpellEffect.Start();
            }

            private void ShowFailVfx(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create("ep7WandFail_main");
                mSpellEffect.ParentTo(mWand, MagicWand.kTipOfWandSlot);
                mSpellEffect.Start();
            }

            private void ShowEpicFailVfx(StateMachineClient sender, IEvent evt)
            {
                // Only the epic-failure handler does more than show an effect: it goes on to poof
                // and fade out the target.
                mSpellEffect = VisualEffect.Create("ep7WandConversionCriticalFail_main");
                mSpellEffect.ParentTo(mWand, MagicWand.kTipOfWandSlot);
                mSpellEffect.Start();
                OnSpellEpicFailure();
            }
            #endregion
            ////////////////////////////////////////////////////////////////////////////
            #region Cleanup
            public override void Cleanup()
            {
                // Returns the wand before the effects are released. The null check covers a run
                // that never chose a wand.
                if (mWand != null)
                    mWand.FinishUsing(Actor);
                if (mSpellEffect != null)
                {
                    // Each effect is stopped, disposed and set to null, so a second Cleanup call
                    // finds nothing left to release.
                    mSpellEffect.Stop();
                    mSpellEffect.Dispose();
                    mSpellEffect = null;
                }
                if (mPoofEffect != null)
                {
                    mPoofEffect.Stop();
                    mPoofEffect.Dispose();
                    mPoofEffect = null;
                }
                // Base cleanup runs last, after this class has released its own wand and effects.
                base.Cleanup();
            }
            /// <summary>
            /// Builds a fish bowl out of the world with the fish marked as born in the tank.
            /// Returns that bowl as a GameObject, or null when creation fails.
            /// </summary>
            private static GameObject CreateFishBowlAndAddFish(FishType fishtype)
            {
                IGameObject FishBowlMediator = (IGameObject)null;
                FishInitParameters initParameters = new FishInitParameters(fishtype);
                if (initParameters != null)
                {
                    initParameters.IsBornInTank = true;
                    FishBowlMediator = GlobalFunctions.CreateObjectOutOfWorld(kFishBowlMedatorName, null, initParameters);
                }
                // A FailureObject result is destroyed here and reported to the caller as null.
                if (FishBowlMediator is FailureObject)
                {
                    FishBowlMediator.Destroy();
                    return null;
                }
                // If creation produced no object at all, null passes straight through here.
                return FishBowlMediator as GameObject;
            }
            #endregion
        }
    }
}
