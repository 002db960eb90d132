/*
 * Holds the undoable edit steps and operations that Create-a-Sim logic uses for part removal,
 * outfit category and index changes, outfit add and remove, uniform saving, and randomizing sims,
 * pets, robots and faces. An Operation builds its list of Steps in Initialize, and the Steps reach
 * shared editor state through CASLogic.GetSingleton(), changing it in Apply and putting it back in
 * Undo. Many steps record the before-state either in their constructor or on their first Apply,
 * guarded by mFirstTime. Later Applies replay stored results, so a repeat after Undo gives the
 * same random or computed outcome instead of a new one. The randomize operations also write voice
 * values straight to the singleton while building steps, and pass the previous values to the
 * steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Metadata;
using Sims3.UI.Hud;
using Sims3.UI.Controller;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.CAS {
    public partial class CASLogic : IScriptLogic, IHasScriptProxy, IPersistable, ICASModel {
        private partial class BlendChangeStep : CASLogic.Operation.Step {
            /// <summary>
            /// Pushes the stored new amount into the singleton and then fires OnFacialBlendApplied,
            /// so listeners see the blend after it has changed; the null check lets the step run
            /// when nobody is subscribed.
            /// </summary>
            public override void Apply() {
                CASLogic singleton = CASLogic.GetSingleton();
                singleton.ExecuteSetBlendAmount(this.mBlend, this.mNewAmount);
                if (singleton.OnFacialBlendApplied != null) {
                    singleton.OnFacialBlendApplied();
                }
            }

            /// <summary>
            /// The amount before the change is kept next to the new one, so the step holds both
            /// ends of the edit.
            /// </summary>
            public BlendChangeStep(FacialBlend facialBlend, float newAmount, float oldAmount) {
                this.mBlend = facialBlend;
                this.mNewAmount = newAmount;
                this.mOldAmount = oldAmount;
            }
        }

        /// <summary>
        /// Removes one worn part and remembers its design preset, so the part can come back with
        /// its look intact.
        /// </summary>
        private class RemoveCASPartStep : CASLogic.Operation.Step {
            private CASPart mPart;
            private string mPreset;
            private bool mFirstTime = true;

            /// <summary>
            /// The part is added back first so the saved preset string has a worn part to apply to.
            /// </summary>
            public override void Undo() {
                CASLogic.GetSingleton().ExecuteAddPart(this.mPart);
                CASLogic.GetSingleton().ExecuteApplyPresetStringToPart(this.mPart, this.mPreset);
            }

            /// <summary>
            /// The preset is read only on the first Apply, while the part is still worn. A later
            /// Apply after Undo would read the preset already restored, so reading once keeps the
            /// original.
            /// </summary>
            public override void Apply() {
                if (this.mFirstTime) {
                    this.mPreset = CASLogic.GetSingleton().mBuilder.GetDesignPresetString(this.mPart);
                    this.mFirstTime = false;
                }
                CASLogic.GetSingleton().ExecuteRemovePart(this.mPart);
            }

            public RemoveCASPartStep(CASPart part) {
                this.mPart = part;
            }
        }

        /// <summary>
        /// Batch form of the single-part removal; mPresets lines up index for index with mParts.
        /// </summary>
        private class RemoveCASPartsStep : CASLogic.Operation.Step {
            private CASPart[] mParts;
            private string[] mPresets;
            private bool mFirstTime = true;

            /// <summary>
            /// Parts come back in array order, each followed at once by its own preset.
            /// </summary>
            public override void Undo() {
                for (int i = 0; i < this.mParts.Length; i++) {
                    CASLogic.GetSingleton().ExecuteAddPart(this.mParts[i]);
                    CASLogic.GetSingleton().ExecuteApplyPresetStringToPart(this.mParts[i], this.mPresets[i]);
                }
            }

            /// <summary>
            /// mFirstTime is cleared only after the loop, so every part's preset is captured on the
            /// first pass and none on later passes.
            /// </summary>
            public override void Apply() {
                for (int i = 0; i < this.mParts.Length; i++) {
                    if (this.mFirstTime) {
                        this.mPresets[i] = CASLogic.GetSingleton().mBuilder.GetDesignPresetString(this.mParts[i]);
                    }
                    CASLogic.GetSingleton().ExecuteRemovePart(this.mParts[i]);
                }
                this.mFirstTime = false;
            }

            /// <summary>
            /// The preset array is sized from the parts array here, so an empty parts array gives
            /// an empty preset array and Apply and Undo then do nothing.
            /// </summary>
            public RemoveCASPartsStep(CASPart[] parts) {
                this.mParts = parts;
                this.mPresets = new string[this.mParts.Length];
            }
        }

        /// <summary>
        /// Wraps a single SetCategoryStep; the Category setter changes only the value used when
        /// Initialize builds that step.
        /// </summary>
        private class SetCategoryOperation : CASLogic.Operation {
            private OutfitCategories mCategory;

            public OutfitCategories Category {
                get {
                    return this.mCategory;
                }
                set {
                    this.mCategory = value;
                }
            }

            protected override void Initialize() {
                base.AddStep(new CASLogic.SetCategoryStep(this.mCategory));
            }

            public SetCategoryOperation(OutfitCategories category) {
                this.mCategory = category;
            }
        }

        /// <summary>
        /// The previous category and outfit index are taken when the step is built, not when it
        /// applies, so they describe the state at construction time.
        /// </summary>
        private class SetCategoryStep : CASLogic.Operation.Step {
            private OutfitCategories mCategory;
            private OutfitCategories mOldCategory;
            private int mOldIndex;

            public SetCategoryStep(OutfitCategories category) {
                this.mCategory = category;
                this.mOldCategory = CASLogic.GetSingleton().OutfitCategory;
                this.mOldIndex = CASLogic.GetSingleton().OutfitIndex;
            }

            public override void Apply() {
                // Apply passes only the category, while Undo passes both the old category and the
                // old index, so undo returns to the exact outfit slot that was selected.
                CASLogic.GetSingleton().ExecuteSetCategory(this.mCategory);
            }

            public override void Undo() {
                CASLogic.GetSingleton().ExecuteSetCategory(this.mOldCategory, this.mOldIndex);
            }
        }

        /// <summary>
        /// Like SetCategoryStep, but it also moves to an explicit outfit index; both old values are
        /// captured at construction.
        /// </summary>
        private class SetCategoryIndexStep : CASLogic.Operation.Step {
            private OutfitCategories mCategory;
            private OutfitCategories mOldCategory;
            private int mIndex;
            private int mOldIndex;

            public SetCategoryIndexStep(OutfitCategories category, int index) {
                this.mIndex = index;
                this.mCategory = category;
                this.mOldCategory = CASLogic.GetSingleton().OutfitCategory;
                this.mOldIndex = CASLogic.GetSingleton().OutfitIndex;
            }

            public override void Apply() {
                CASLogic.GetSingleton().ExecuteSetCategory(this.mCategory, this.mIndex);
            }

            public override void Undo() {
                CASLogic.GetSingleton().ExecuteSetCategory(this.mOldCategory, this.mOldIndex);
            }
        }

        private class SetOutfitIndexOperation : CASLogic.Operation {
            private int mIndex;

            protected override void Initialize() {
                base.AddStep(new CASLogic.SetOutfitIndexStep(this.mIndex));
            }

            public SetOutfitIndexOperation(int index) {
                this.mIndex = index;
            }
        }

        /// <summary>
        /// Records the currently selected outfit index at construction so Undo can return to it.
        /// </summary>
        private class SetOutfitIndexStep : CASLogic.Operation.Step {
            private int mIndex;
            private int mOldIndex;

            public SetOutfitIndexStep(int index) {
                this.mIndex = index;
                this.mOldIndex = CASLogic.GetSingleton().OutfitIndex;
            }

            public override void Apply() {
                CASLogic.GetSingleton().ExecuteSetOutfitIndex(this.mIndex);
            }

            public override void Undo() {
                CASLogic.GetSingleton().ExecuteSetOutfitIndex(this.mOldIndex);
            }
        }

        /// <summary>
        /// mUndoable comes from the caller here, unlike the uniform deletes below, which always set
        /// it false.
        /// </summary>
        private class RemoveOutfitOperation : CASLogic.Operation {
            private int mIndex;
            private OutfitCategories mCategory;

            protected override void Initialize() {
                base.AddStep(new CASLogic.RemoveOutfitStep(this.mCategory, this.mIndex));
            }

            public RemoveOutfitOperation(OutfitCategories category, int index, bool undoable) {
                this.mIndex = index;
                this.mCategory = category;
                this.mUndoable = undoable;
            }
        }

        /// <summary>
        /// Removes one outfit from a category and keeps the removed outfit and the prior selection
        /// so Undo can reinsert it.
        /// </summary>
        private class RemoveOutfitStep : CASLogic.Operation.Step {
            private int mIndex;
            private int mOldIndex;
            private SimOutfit mOldOutfit;
            private OutfitCategories mCategory;
            private bool mFirstTime = true;

            public override void Apply() {
                CASLogic singleton = CASLogic.GetSingleton();
                // The index is captured only on the first Apply. A redo runs after Undo has
                // restored it, so capturing again would record the same value. The outfit is the
                // one RemoveOutfit hands back below.
                if (this.mFirstTime) {
                    this.mFirstTime = false;
                    this.mOldIndex = singleton.OutfitIndex;
                }
                int num = this.mOldIndex;
                // Removing an outfit at or before the selected slot in the selected category
                // shifts the selection down by one. Example: with outfit 3 selected, removing
                // outfit 1 moves the selection to 2; removing outfit 5 leaves it at 3.
                if (this.mCategory == singleton.OutfitCategory && this.mIndex <= this.mOldIndex) {
                    num = this.mOldIndex - 1;
                    singleton.ExecuteSetOutfitIndex(num);
                }
                SimDescriptionCore simDescriptionCore = singleton.CurrentSimDescription as SimDescriptionCore;
                if (simDescriptionCore != null) {
                    // The outfit is removed from the description object directly, and the step
                    // fires the remove-outfit event itself afterwards.
                    SimOutfit removed = simDescriptionCore.RemoveOutfit(this.mCategory, this.mIndex, false);
                    // A null result does not overwrite the stored outfit, so an outfit captured
                    // earlier is kept.
                    if (removed != null) {
                        this.mOldOutfit = removed;
                    }
                    singleton.CallRemoveOutfitEvent();
                }
            }

            /// <summary>
            /// The outfit goes back into its original category slot before the selection is
            /// restored, so the restored index points at an existing outfit.
            /// </summary>
            public override void Undo() {
                CASLogic singleton = CASLogic.GetSingleton();
                SimDescriptionCore simDescriptionCore = singleton.CurrentSimDescription as SimDescriptionCore;
                if (simDescriptionCore != null) {
                    simDescriptionCore.AddOutfit(this.mOldOutfit, this.mCategory, this.mIndex);
                }
                singleton.ExecuteSetOutfitIndex(this.mOldIndex);
            }

            public RemoveOutfitStep(OutfitCategories category, int index) {
                this.mIndex = index;
                this.mCategory = category;
            }
        }

        /// <summary>
        /// Adds a blank outfit to a category and then selects it, as two steps that undo together.
        /// </summary>
        private class AddSelectOutfitOperation : CASLogic.Operation {
            private OutfitCategories mCategory;

            protected override void Initialize() {
                CASLogic singleton = CASLogic.GetSingleton();
                base.AddStep(new CASLogic.AddOutfitStep(this.mCategory));
                // The index is the category's outfit count read while the steps are being built.
                // If the add step has not applied yet, that count is the index the new outfit will
                // get: with outfits 0 and 1, the new one lands at 2.
                base.AddStep(new CASLogic.SetOutfitIndexStep(singleton.GetOutfits(this.mCategory).Count));
            }

            public AddSelectOutfitOperation(OutfitCategories category) {
                this.mCategory = category;
            }
        }

        /// <summary>
        /// Appends an outfit and remembers where it landed, so Undo removes that same slot.
        /// </summary>
        private class AddOutfitStep : CASLogic.Operation.Step {
            private int mIndex;
            private OutfitCategories mCategory;

            public AddOutfitStep(OutfitCategories category) {
                this.mCategory = category;
            }

            public override void Apply() {
                CASLogic singleton = CASLogic.GetSingleton();
                singleton.AddOutfit(this.mCategory);
                // The new outfit is taken to be the last in its category, so its index is the
                // count minus one after the add.
                this.mIndex = singleton.GetOutfits(this.mCategory).Count - 1;
            }

            public override void Undo() {
                CASLogic singleton = CASLogic.GetSingleton();
                singleton.RemoveOutfit(this.mCategory, this.mIndex);
            }
        }

        /// <summary>
        /// Queues a single step that saves the current outfit as a uniform under the given title
        /// and component value.
        /// </summary>
        private class SaveUniformOperation : CASLogic.Operation {
            private ulong mComponents;
            private string mTitle;

            protected override void Initialize() {
                base.AddStep(new CASLogic.SaveUniformStep(this.mTitle, this.mComponents));
            }

            public SaveUniformOperation(string title, ulong components) {
                this.mComponents = components;
                this.mTitle = title;
            }
        }

        private class SaveUniformStep : CASLogic.Operation.Step {
            private string mTitle;
            private ulong mComponents;
            private bool mFirstTime = true;

            public SaveUniformStep(string title, ulong components) {
                this.mTitle = title;
                this.mComponents = components;
            }

            /// <summary>
            /// The save runs only on the first Apply; later Applies do nothing, so the uniform is
            /// written once.
            /// </summary>
            public override void Apply() {
                if (this.mFirstTime) {
                    this.mFirstTime = false;
                    CASLogic.GetSingleton().SaveOutfit(this.mTitle, this.mComponents);
                }
            }

            /// <summary>
            /// Undo leaves the saved uniform in place.
            /// </summary>
            public override void Undo() {
            }
        }

        private class DeleteUserUniformOperation : CASLogic.Operation {
            private ResourceKey mKey;

            protected override void Initialize() {
                base.AddStep(new CASLogic.DeleteUserUniformStep(this.mKey));
            }

            /// <summary>
            /// Marked not undoable in the constructor, so callers cannot choose otherwise.
            /// </summary>
            public DeleteUserUniformOperation(ResourceKey key) {
                this.mKey = key;
                this.mUndoable = false;
            }
        }

        private class DeleteUserUniformStep : CASLogic.Operation.Step {
            private ResourceKey mKey;
            private bool mFirstTime = true;

            public DeleteUserUniformStep(ResourceKey key) {
                this.mKey = key;
            }

            /// <summary>
            /// Deletes the user uniform only on the first Apply; repeated Applies do not delete
            /// again.
            /// </summary>
            public override void Apply() {
                if (this.mFirstTime) {
                    this.mFirstTime = false;
                    CASLogic.GetSingleton().DeleteUserOutfit(this.mKey);
                }
            }

            public override void Undo() {
            }
        }

        private class SaveUserUniformOperation : CASLogic.Operation {
            private ulong mComponents;

            protected override void Initialize() {
                base.AddStep(new CASLogic.SaveUserUniformStep(this.mComponents));
            }

            /// <summary>
            /// Like the delete operation, this one is always built with mUndoable false.
            /// </summary>
            public SaveUserUniformOperation(ulong components) {
                this.mComponents = components;
                this.mUndoable = false;
            }
        }

        private class SaveUserUniformStep : CASLogic.Operation.Step {
            private ulong mComponents;
            private bool mFirstTime = true;

            public SaveUserUniformStep(ulong components) {
                this.mComponents = components;
            }

            /// <summary>
            /// The user outfit is saved only on the first Apply, and Undo below does nothing.
            /// </summary>
            public override void Apply() {
                if (this.mFirstTime) {
                    this.mFirstTime = false;
                    CASLogic.GetSingleton().SaveUserOutfit(this.mComponents);
                }
            }

            public override void Undo() {
            }
        }

        /// <summary>
        /// Builds the full random sim: outfit and traits, then hair, beard and eyebrow colors,
        /// favorites, zodiac sign, and voice.
        /// </summary>
        private class RandomizeSimOperation : CASLogic.Operation {
            protected override void Initialize() {
                CASLogic singleton = CASLogic.GetSingleton();
                base.AddStep(new CASLogic.RandomizeSimStep());
                List<object> allColors = singleton.GetHairColorPresets();
                int count = allColors.Count;
                // The first roll decides whether the beard shares the hair preset. The eyebrows
                // match the hair whenever that roll succeeds, and otherwise get their own roll
                // against kRandomEyeBrowMatchesHair.
                bool flag = RandomUtil.GetFloat(1f) <= CASLogic.kRandomUseHairForBeard;
                bool flag2 = flag || (RandomUtil.GetFloat(1f) <= CASLogic.kRandomEyeBrowMatchesHair);
                // Every color, favorite and voice step below is added only when at least one hair
                // color preset exists; with none, only RandomizeSimStep is queued.
                if (count > 0) {
                    int index = RandomUtil.GetInt(count - 1);
                    Sims3.SimIFace.Color[] colors = ColorInfo.FromResourceKey((ResourceKey)allColors[index]).Colors;
                    // Elders may swap the preset colors for a random gray color set, at a chance
                    // of kRandomElderGrayHair.
                    if (singleton.Age == CASAgeGenderFlags.Elder) {
                        if (RandomUtil.GetFloat(1f) <= CASLogic.kRandomElderGrayHair) {
                            colors = Genetics.GetRandomElderHairColor();
                        }
                    } else {
                        // For other ages, the loop keeps drawing presets while the first color is
                        // light and near-gray: red at least 175, and green and blue each within 2
                        // of red. Example: (200, 199, 201) is redrawn, while (200, 180, 150) is
                        // kept.
                        while ((colors[0].Red >= 175) && (Math.Abs(colors[0].Red - colors[0].Green) <= 2) && (Math.Abs(colors[0].Red - colors[0].Blue) <= 2)) {
                            index = RandomUtil.GetInt(count - 1);
                            colors = ColorInfo.FromResourceKey((ResourceKey)allColors[index]).Colors;
                        }
                    }
                    // A shared beard reuses the final hair preset index; otherwise it draws its
                    // own random preset.
                    Sims3.SimIFace.Color[] beardColors = flag ? ColorInfo.FromResourceKey((ResourceKey)allColors[index]).Colors : ColorInfo.FromResourceKey((ResourceKey)allColors[RandomUtil.GetInt(count - 1)]).Colors;
                    // Eyebrows take the hair colors when they match the hair, and the beard colors
                    // otherwise.
                    Sims3.SimIFace.Color[] browMatch = flag2 ? colors : beardColors;
                    // Colors[2] is read from every chosen color set here, so each set needs at
                    // least three entries.
                    base.AddStep(new CASLogic.SetAllHairColorStep(BodyTypes.Hair, colors, flag2, colors[2], true, true));
                    base.AddStep(new CASLogic.SetAllHairColorStep(BodyTypes.Beard, beardColors, !flag2, beardColors[2], singleton.mCurrentSimData.BeardUsesHairColor, flag));
                    base.AddStep(new CASLogic.SetAllHairColorStep(BodyTypes.EyeBrow, browMatch, false, browMatch[2], true, true));
                    base.AddStep(new CASLogic.SetEyebrowsUseHairColorStep(flag2));
                    Random random = new Random();
                    Array foodList = CASCharacter.GetInstalledFavoriteFoodList();
                    // The food is drawn from index 1 up to the last entry, so the list's first
                    // entry is never chosen.
                    FavoriteFoodType favoriteFoodType = (FavoriteFoodType)foodList.GetValue(random.Next(1, foodList.Length));
                    // For a vegetarian sim the draw repeats until the recipe is vegetarian or has
                    // a vegetarian alternative.
                    if (singleton.IsVegetarian()) {
                        IRecipe recipe = singleton.GetRecipe(favoriteFoodType);
                        while (!recipe.IsVegetarian && !recipe.HasVegetarianAlternative) {
                            favoriteFoodType = (FavoriteFoodType)foodList.GetValue(random.Next(1, foodList.Length));
                            recipe = singleton.GetRecipe(favoriteFoodType);
                        }
                    }
                    base.AddStep(new CASLogic.SetFavoriteFoodStep(favoriteFoodType));
                    Array musicList = CASCharacter.GetInstalledFavoriteMusicList();
                    FavoriteMusicType favoriteMusicType = FavoriteMusicType.NONE;
                    // Draws, again skipping index 0, until the result is not NONE.
                    do {
                        favoriteMusicType = (FavoriteMusicType)musicList.GetValue(random.Next(1, musicList.Length));
                    }
                    while (favoriteMusicType == FavoriteMusicType.NONE);
                    base.AddStep(new CASLogic.SetFavoriteMusicStep(favoriteMusicType));
                    base.AddStep(new CASLogic.SetFavoriteColorStep(CASCharacter.kColors[random.Next(0, CASCharacter.kColors.Length)].mColor));
                    // The sign is picked from enum values 0 through 11.
                    base.AddStep(new CASLogic.SetSignStep((Zodiac)random.Next(0, 12)));
                    VoiceVariationType voiceVariation = singleton.VoiceVariation;
                    // The new voice goes straight onto the singleton now, and the step gets the
                    // old voice. The pick ranges from 0 up to, but not including, the number of
                    // voice types for the current age.
                    singleton.VoiceVariation = (VoiceVariationType)random.Next(0, CASCharacter.GetNumVoiceTypes(singleton.Age));
                    base.AddStep(new CASLogic.SetVoiceVariationStep(voiceVariation));
                    float voicePitchModifier = singleton.VoicePitchModifier;
                    // Pitch uses the same pattern: a new random value is set at once, and the
                    // previous value goes into the step.
                    singleton.VoicePitchModifier = RandomUtil.GetFloat(1f);
                    base.AddStep(new CASLogic.SetPitchStep(voicePitchModifier));
                }
            }
        }

        /// <summary>
        /// Randomizes a pet, possibly switching between the two dog species first, then randomizes
        /// its pitch.
        /// </summary>
        private class RandomizePetOperation : CASLogic.Operation {
            protected override void Initialize() {
                CASLogic singleton = CASLogic.GetSingleton();
                // A Dog or LittleDog switches to the other dog species on a coin flip; other
                // species never switch. The species step is queued ahead of RandomizePetStep.
                if (singleton.Species == CASAgeGenderFlags.Dog) {
                    if (RandomUtil.CoinFlip()) {
                        base.AddStep(new CASLogic.SetSpeciesStep(CASAgeGenderFlags.LittleDog));
                    }
                } else if ((singleton.Species == CASAgeGenderFlags.LittleDog) && RandomUtil.CoinFlip()) {
                    base.AddStep(new CASLogic.SetSpeciesStep(CASAgeGenderFlags.Dog));
                }
                base.AddStep(new CASLogic.RandomizePetStep());
                // The current pitch is saved for the step before a new random pitch is written
                // directly to the singleton.
                float voicePitchModifier = singleton.VoicePitchModifier;
                singleton.VoicePitchModifier = RandomUtil.GetFloat(1f);
                base.AddStep(new CASLogic.SetPitchStep(voicePitchModifier));
            }
        }

        /// <summary>
        /// Randomizes a robot's outfit and voice, with no traits, hair colors or favorites.
        /// </summary>
        private class RandomizeRobotOperation : CASLogic.Operation {
            protected override void Initialize() {
                CASLogic singleton = CASLogic.GetSingleton();
                base.AddStep(new CASLogic.RandomizeRobotStep());
                Random random = new Random();
                VoiceVariationType voiceVariation = singleton.VoiceVariation;
                // The voice is drawn from the types for the current age and set at once; the step
                // keeps the previous voice.
                singleton.VoiceVariation = (VoiceVariationType)random.Next(0, CASCharacter.GetNumVoiceTypes(singleton.Age));
                base.AddStep(new CASLogic.SetVoiceVariationStep(voiceVariation));
                float voicePitchModifier = singleton.VoicePitchModifier;
                singleton.VoicePitchModifier = RandomUtil.GetFloat(1f);
                base.AddStep(new CASLogic.SetPitchStep(voicePitchModifier));
            }
        }

        /// <summary>
        /// Wraps a single RandomizeFaceStep, so all the random values are fixed when the operation
        /// initializes.
        /// </summary>
        private class RandomizeFaceOperation : CASLogic.Operation {
            protected override void Initialize() {
                base.AddStep(new CASLogic.RandomizeFaceStep());
            }
        }

        /// <summary>
        /// Randomizes facial blends and eye color. Every new value is chosen in the constructor, so
        /// Apply and Undo only replay stored lists and preset strings.
        /// </summary>
        private class RandomizeFaceStep : CASLogic.Operation.Step {
            private List<CASLogic.BlendAmount> mOldBlends;
            private List<CASLogic.BlendAmount> mNewBlends;
            private string mOldEyeColorPreset;
            private string mNewEyeColorPreset;
            private CASPart mEyePart;

            public RandomizeFaceStep() {
                this.mNewBlends = CASLogic.GetSingleton().GetRandomBlendAmounts();
                this.mOldBlends = new List<CASLogic.BlendAmount>();
                // The builder's blend table maps resource keys to float amounts. Every entry goes
                // into the old list, and body blends are also copied into the new list unchanged.
                Hashtable facialBlends = CASLogic.GetSingleton().mBuilder.GetFacialBlends();
                foreach (DictionaryEntry dictionaryEntry in facialBlends) {
                    FacialBlend facialBlend = new Sims3.SimIFace.CAS.FacialBlend((ResourceKey)dictionaryEntry.Key);
                    this.mOldBlends.Add(new CASLogic.BlendAmount(facialBlend, (float)dictionaryEntry.Value));
                    // Apply clears all blends before setting the new list, so body blends copied
                    // here keep the body shape while only the face is randomized.
                    if (facialBlend.IsBodyBlend()) {
                        this.mNewBlends.Add(new CASLogic.BlendAmount(facialBlend, (float)dictionaryEntry.Value));
                    }
                }
                List<CASPart> wornParts = CASLogic.GetSingleton().GetWornParts(BodyTypes.EyeColor);
                // The first worn eye-color part is the one recolored; the code expects at least
                // one to be worn.
                this.mEyePart = wornParts[0];
                uint num = CASUtils.PartDataNumPresets(this.mEyePart.Key);
                // A random preset index is chosen from the part's preset count.
                this.mNewEyeColorPreset = CASUtils.PartDataGetPreset(this.mEyePart.Key, (uint)RandomUtil.GetInt((int)num - 1));
                // The current eye preset is read here, before any change, for Undo to restore.
                this.mOldEyeColorPreset = CASLogic.GetSingleton().mBuilder.GetDesignPresetString(this.mEyePart);
            }

            public override void Apply() {
                // Blends and the current compound blend are cleared first, so only the stored list
                // remains afterwards.
                CASLogic.GetSingleton().mBuilder.ClearBlends();
                CASLogic.GetSingleton().ClearCurrentCompoundBlend();
                foreach (CASLogic.BlendAmount current in this.mNewBlends) {
                    CASLogic.GetSingleton().mBuilder.SetFacialBlend(current.blend.GetKey(), current.amount);
                }
                OutfitUtils.ApplyPresetStringToPart(CASLogic.GetSingleton().mBuilder, this.mEyePart, this.mNewEyeColorPreset);
                CASLogic singleton = CASLogic.GetSingleton();
                if (singleton.OnSimFaceRandomized != null) {
                    singleton.OnSimFaceRandomized();
                }
                // Apply marks randomize state dirty; Undo does not clear the flag.
                singleton.mbRandomizeDirty = true;
            }

            /// <summary>
            /// Mirrors Apply using the captured old blends and old eye preset.
            /// </summary>
            public override void Undo() {
                CASLogic.GetSingleton().mBuilder.ClearBlends();
                CASLogic.GetSingleton().ClearCurrentCompoundBlend();
                foreach (CASLogic.BlendAmount current in this.mOldBlends) {
                    CASLogic.GetSingleton().mBuilder.SetFacialBlend(current.blend.GetKey(), current.amount);
                }
                OutfitUtils.ApplyPresetStringToPart(CASLogic.GetSingleton().mBuilder, this.mEyePart, this.mOldEyeColorPreset);
                CASLogic singleton = CASLogic.GetSingleton();
                if (singleton.OnSimFaceRandomized != null) {
                    singleton.OnSimFaceRandomized();
                }
            }
        }

        /// <summary>
        /// Randomizes a sim's traits and outfit once, then replays the stored outfit and traits on
        /// later Applies.
        /// </summary>
        private class RandomizeSimStep : CASLogic.Operation.Step {
            private SimOutfit mOldOutfit;
            private SimOutfit mNewOutfit;
            private List<TraitNames> mOldTraits;
            private List<TraitNames> mNewTraits;
            private bool mFirstTime = true;

            public override void Apply() {
                CASLogic singleton = CASLogic.GetSingleton();
                // On the first Apply the current outfit and trait ids are captured before anything
                // changes. New random traits are set before the outfit is randomized, and the
                // resulting outfit is read back afterwards.
                if (this.mFirstTime) {
                    this.mFirstTime = false;
                    this.mOldOutfit = singleton.GetCurrentOutfit();
                    this.mOldTraits = new List<TraitNames>();
                    List<Trait> traits = singleton.GetTraits();
                    foreach (Trait current in traits) {
                        this.mOldTraits.Add((TraitNames)current.TraitGuid);
                    }
                    this.mNewTraits = singleton.GetRandomTraits();
                    singleton.ExecuteSetTraits(this.mNewTraits, false, true);
                    singleton.RandomizeOutfit();
                    this.mNewOutfit = singleton.GetCurrentOutfit();
                } else {
                    // A later Apply sets the stored outfit first and then the stored traits,
                    // without new random picks.
                    singleton.ExecuteSetOutfit(this.mNewOutfit);
                    singleton.ExecuteSetTraits(this.mNewTraits, false, true);
                }
                if (singleton.OnSimRandomized != null) {
                    singleton.OnSimRandomized();
                }
            }

            /// <summary>
            /// Restores the outfit and traits captured on the first Apply, then notifies listeners.
            /// </summary>
            public override void Undo() {
                CASLogic.GetSingleton().ExecuteSetOutfit(this.mOldOutfit);
                CASLogic.GetSingleton().ExecuteSetTraits(this.mOldTraits, false, true);
                if (CASLogic.GetSingleton().OnSimRandomized != null) {
                    CASLogic.GetSingleton().OnSimRandomized();
                }
            }
        }

        /// <summary>
        /// Pet form of the sim randomize step; it also refreshes horse hair colors from the builder
        /// when the pet has a HorseManager.
        /// </summary>
        private class RandomizePetStep : CASLogic.Operation.Step {
            private SimOutfit mOldOutfit;
            private SimOutfit mNewOutfit;
            private List<TraitNames> mOldTraits;
            private List<TraitNames> mNewTraits;
            private bool mFirstTime = true;

            public override void Apply() {
                CASLogic singleton = CASLogic.GetSingleton();
                if (this.mFirstTime) {
                    this.mFirstTime = false;
                    this.mOldOutfit = singleton.GetCurrentOutfit();
                    this.mOldTraits = new List<TraitNames>();
                    List<Trait> traits = singleton.GetTraits();
                    foreach (Trait current in traits) {
                        this.mOldTraits.Add((TraitNames)current.TraitGuid);
                    }
                    this.mNewTraits = singleton.GetRandomTraits();
                    singleton.ExecuteSetTraits(this.mNewTraits, false, true);
                    // Traits are set first, then the pet is randomized. Horse mane, hoof, tail and
                    // unicorn horn colors are pulled from the builder after that, so they reflect
                    // the randomized look.
                    singleton.RandomizePet();
                    SimDescription simDescription = singleton.CurrentSimDescription as SimDescription;
                    if (simDescription != null) {
                        HorseManager horseManager = simDescription.PetManager as HorseManager;
                        if (horseManager != null) {
                            // The mane, hoof and tail calls also pass the horse manager's genetic
                            // key fields by reference.
                            horseManager.ActiveManeHairColors = OutfitUtils.ExtractHairColor(singleton.mBuilder, BodyTypes.HorseMane, ref horseManager.GeneticManeKey);
                            horseManager.ActiveHoofHairColors = OutfitUtils.ExtractHairColor(singleton.mBuilder, BodyTypes.HorseHoof, ref horseManager.GeneticHoofKey);
                            horseManager.ActiveTailHairColors = OutfitUtils.ExtractHairColor(singleton.mBuilder, BodyTypes.HorseTail, ref horseManager.GeneticTailKey);
                            horseManager.ActiveUnicornBeardHairColors = OutfitUtils.ExtractHairColor(singleton.mBuilder, BodyTypes.UnicornHorn);
                        }
                    }
                    this.mNewOutfit = singleton.GetCurrentOutfit();
                } else {
                    // A later Apply restores the stored outfit and traits, then pulls the horse
                    // colors again from the restored builder state.
                    singleton.ExecuteSetOutfit(this.mNewOutfit);
                    singleton.ExecuteSetTraits(this.mNewTraits, false, true);
                    SimDescription simDescription2 = singleton.CurrentSimDescription as SimDescription;
                    if (simDescription2 != null) {
                        HorseManager horseManager2 = simDescription2.PetManager as HorseManager;
                        if (horseManager2 != null) {
                            horseManager2.ActiveManeHairColors = OutfitUtils.ExtractHairColor(singleton.mBuilder, BodyTypes.HorseMane, ref horseManager2.GeneticManeKey);
                            horseManager2.ActiveHoofHairColors = OutfitUtils.ExtractHairColor(singleton.mBuilder, BodyTypes.HorseHoof, ref horseManager2.GeneticHoofKey);
                            horseManager2.ActiveTailHairColors = OutfitUtils.ExtractHairColor(singleton.mBuilder, BodyTypes.HorseTail, ref horseManager2.GeneticTailKey);
                            horseManager2.ActiveUnicornBeardHairColors = OutfitUtils.ExtractHairColor(singleton.mBuilder, BodyTypes.UnicornHorn);
                        }
                    }
                }
                if (singleton.OnSimRandomized != null) {
                    singleton.OnSimRandomized();
                }
            }

            public override void Undo() {
                CASLogic singleton = CASLogic.GetSingleton();
                singleton.ExecuteSetOutfit(this.mOldOutfit);
                // Undo passes false as the last trait argument, where Apply passes true.
                singleton.ExecuteSetTraits(this.mOldTraits, false, false);
                SimDescription simDescription = singleton.CurrentSimDescription as SimDescription;
                if (simDescription != null) {
                    HorseManager horseManager = simDescription.PetManager as HorseManager;
                    if (horseManager != null) {
                        // The restored mane, hoof and tail colors are read back from the builder
                        // after the old outfit is set.
                        horseManager.ActiveManeHairColors = OutfitUtils.ExtractHairColor(singleton.mBuilder, BodyTypes.HorseMane);
                        horseManager.ActiveHoofHairColors = OutfitUtils.ExtractHairColor(singleton.mBuilder, BodyTypes.HorseHoof);
                        horseManager.ActiveTailHairColors = OutfitUtils.ExtractHairColor(singleton.mBuilder, BodyTypes.HorseTail);
                    }
                }
                if (singleton.OnSimRandomized != null) {
                    singleton.OnSimRandomized();
                }
            }
        }

        /// <summary>
        /// Randomizes only the outfit on first Apply and replays the stored outfit afterwards.
        /// </summary>
        private class RandomizeRobotStep : CASLogic.Operation.Step {
            private SimOutfit mOldOutfit;
            private SimOutfit mNewOutfit;
            private bool mFirstTime = true;

            public override void Apply() {
                CASLogic singleton = CASLogic.GetSingleton();
                if (this.mFirstTime) {
                    this.mFirstTime = false;
                    this.mOldOutfit = singleton.GetCurrentOutfit();
                    singleton.RandomizeOutfit();
                    this.mNewOutfit = singleton.GetCurrentOutfit();
                } else {
                    singleton.ExecuteSetOutfit(this.mNewOutfit);
                }
                if (singleton.OnSimRandomized != null) {
                    singleton.OnSimRandomized();
                }
            }

            public override void Undo() {
                // Puts back the outfit captured before randomizing and notifies listeners.
                CASLogic.GetSingleton().ExecuteSetOutfit(this.mOldOutfit);
                if (CASLogic.GetSingleton().OnSimRandomized != null) {
                    CASLogic.GetSingleton().OnSimRandomized();
                }
            }
        }

        /// <summary>
        /// Wraps a single RandomizePetShapeStep.
        /// </summary>
        private class RandomizePetShapeOperation : CASLogic.Operation {
            protected override void Initialize() {
                base.AddStep(new CASLogic.RandomizePetShapeStep());
            }
        }

        private partial class RandomizePetShapeStep : CASLogic.Operation.Step {
            /// <summary>
            /// Blend lists and eye presets are kept as before and after pairs, in the same way as
            /// the face step.
            /// </summary>
            private List<CASLogic.BlendAmount> mOldBlends;
            private List<CASLogic.BlendAmount> mNewBlends;
            private string mOldEyeColorPreset;
            private string mNewEyeColorPreset;
            /// <summary>
            /// The eye and ear parts are each stored as a before and after pair.
            /// </summary>
            private Sims3.SimIFace.CAS.CASPart mOldEyePart;
            private Sims3.SimIFace.CAS.CASPart mNewEyePart;
            private Sims3.SimIFace.CAS.CASPart mOldEarPart;
            private Sims3.SimIFace.CAS.CASPart mNewEarPart;
        }
    }
}
