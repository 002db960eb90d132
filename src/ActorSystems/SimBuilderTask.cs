/*
 * Builds a sim's aged-up or aged-down appearance as a simulator task. It picks the target age,
 * rebuilds the outfits of a fixed set of categories at that age through one SimBuilder, and then
 * replaces the outfits stored on the SimDescription. Simulate sends humans and pets to separate
 * updaters, which fill NewOutfits and find the aged counterpart of the outfit the sim is wearing.
 * For humans, the career, martial-arts and imaginary-friend helpers then add rebuilt uniforms.
 * FinishModelLoad or FinishOutfitSwap commits the results, and SwapModel waits on Done before
 * applying the sim's delayed outfit swap. The Abort flag that Stop sets is polled between steps,
 * and most build steps yield with Simulator.Sleep(0).
 */
using Sims3.Gameplay.Autonomy;
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// A simulator task that owns one SimBuilder for the whole age change and keeps the results
    /// until the outfits are committed.
    /// </summary>
    public class SimBuilderTask : Task
    {
        /// <summary>
        /// The sim being aged. Its age, species, occult state and outfit lists drive every step,
        /// and FinishOutfitSwap writes the results back into it.
        /// </summary>
        internal SimDescription SimDescription;
        /// <summary>
        /// Created once in Simulate and reused (after Clear) for every outfit rebuilt. Stop
        /// disposes it and sets it to null once the task is finished.
        /// </summary>
        internal SimBuilder SimBuilder;
        /// <summary>
        /// Set by Simulate only after the outfits have been committed. SwapModel spins on it before
        /// touching the sim.
        /// </summary>
        internal bool Done;
        /// <summary>
        /// Set when any exception, including a cancellation, escapes the build in Simulate.
        /// FinishModelLoad and SwapModel turn it into a ResetException.
        /// </summary>
        internal bool Failed;
        /// <summary>
        /// Cancellation request set by Stop while work is still running. The build code checks it
        /// between steps and throws OperationCanceledException, which Simulate records as a
        /// failure.
        /// </summary>
        internal bool Abort;
        /// <summary>
        /// Cleared by SwapModel once the delayed outfit swap has been issued.
        /// </summary>
        internal bool SwapPending;
        /// <summary>
        /// Set by the model-swap callback in FinishModelLoad, which polls it each tick.
        /// </summary>
        internal bool mbModelLoaded;
        /// <summary>
        /// Set by the outfit-switch callback in FinishModelLoad, which polls it after the model has
        /// loaded.
        /// </summary>
        internal bool mbOutfitLoaded;
        /// <summary>
        /// When true, Simulate targets a fixed age (Adult for pets, YoungAdult for others) instead
        /// of the next older age.
        /// </summary>
        internal bool mAgingDown;
        /// <summary>
        /// The exception caught in Simulate. It is kept here instead of being rethrown.
        /// </summary>
        internal Exception FailureException;
        /// <summary>
        /// Original outfit key taken from the AgingState. For each outfit removed, FinishOutfitSwap
        /// passes whether that outfit's key differs from this one.
        /// </summary>
        internal ResourceKey mPreservedKey;
        /// <summary>
        /// Category the sim is switched into after the model swap. The outfit updaters set it to
        /// Career when they fall back to the first career outfit; otherwise FinishModelLoad fills
        /// it from the sim's current outfit.
        /// </summary>
        internal OutfitCategories mPostSwapCategory;
        /// <summary>
        /// Rebuilt outfits per category. Each list replaces that category's stored outfits in
        /// FinishOutfitSwap, in list order.
        /// </summary>
        internal Dictionary<OutfitCategories, List<SimOutfit>> NewOutfits = new Dictionary<OutfitCategories, List<SimOutfit>>();
        /// <summary>
        /// Name key for each rebuilt Special outfit. FinishOutfitSwap needs it to call
        /// AddSpecialOutfit.
        /// </summary>
        internal Dictionary<SimOutfit, string> SpecialOutfitKeys = new Dictionary<SimOutfit, string>();
        /// <summary>
        /// Filled by FinishOutfitSwap: each removed outfit key mapped to the key of the outfit that
        /// replaced it.
        /// </summary>
        internal Dictionary<ResourceKey, ResourceKey> OldOutfitKeyToNewOutfitKeyMap = new Dictionary<ResourceKey, ResourceKey>();

        /// <summary>
        /// Horse categories rebuilt on age change. Career must stay in this list, because
        /// UpdatePetOutfitsOnAgeUp indexes NewOutfits[Career] directly.
        /// </summary>
        public static OutfitCategories[] kCategoriesToRebuildDuringHorseAgeUp = new OutfitCategories[5]{ OutfitCategories.Everyday, OutfitCategories.Career, OutfitCategories.Horse_Combat, OutfitCategories.Horse_SportLoose, OutfitCategories.Horse_Parade };
        /// <summary>
        /// Cat and dog categories rebuilt on age change. It includes Career for the same direct
        /// lookup.
        /// </summary>
        public static OutfitCategories[] kCategoriesToRebuildDuringCatDogAgeUp = new OutfitCategories[2]{ OutfitCategories.Everyday, OutfitCategories.Career };
        /// <summary>
        /// Human categories rebuilt on age change. Career must stay here: UpdateSimOutfitsOnAgeUp
        /// reads NewOutfits[Career] after the loop, and that lookup would throw without the key.
        /// </summary>
        private OutfitCategories[] kCategoriesToRebuildDuringAgeUp = new OutfitCategories[8]{ OutfitCategories.Everyday, OutfitCategories.Career, OutfitCategories.Sleepwear, OutfitCategories.Sport, OutfitCategories.Swimwear, OutfitCategories.Formal, OutfitCategories.Party, OutfitCategories.Werewolf };

        private SimBuilderTask()
        {
        }

        /// <summary>
        /// Takes the sim and its original outfit key from the aging state. The target age is worked
        /// out later, in Simulate.
        /// </summary>
        public SimBuilderTask(AgingState state)
        {
            SimDescription = state.SimDescription;
            mPreservedKey = state.mOriginalOutfitKey;
        }

        /// <summary>
        /// Same as the single-argument constructor, but records whether this is an age-down, which
        /// changes the target age in Simulate.
        /// </summary>
        public SimBuilderTask(AgingState state, bool agingDown)
        {
            SimDescription = state.SimDescription;
            mPreservedKey = state.mOriginalOutfitKey;
            mAgingDown = agingDown;
        }

        public override void Simulate()
        {
            // A builder already exists, so this task has already run. A second Simulate does
            // nothing.
            if (SimBuilder != null)
            {
                return;
            }
            CASAgeGenderFlags age;
            if (SimDescription.IsPet)
            {
                // For example, a pet aging down always becomes Adult, and a human aging down
                // becomes YoungAdult, whatever their current age.
                age = (mAgingDown ? CASAgeGenderFlags.Adult : AgingState.GetNextOlderAge(SimDescription.Age, SimDescription.Species));
            }
            else
            {
                age = (mAgingDown ? CASAgeGenderFlags.YoungAdult : AgingState.GetNextOlderAge(SimDescription.Age, SimDescription.Species));
            }
            SimBuilder = new SimBuilder();
            SimBuilder.Species = SimDescription.Species;
            bool modelPreservedAtEnd = false;
            SimBuilder.UseCompression = true;
            SimOutfit currentAgedOutfit = null;
            OutfitCategories initialCategory = OutfitCategories.Everyday;
            // Everything up to the model build runs inside this try, so a cancellation or any
            // other error only marks the task Failed. Committing the outfits happens afterwards in
            // either case.
            try
            {
                SimOutfit initialOutfit = SimDescription.GetOutfit(OutfitCategories.Everyday, 0);
                // The Everyday outfit at index 0 is the base for the aged look. Career index 0 is
                // the fallback, and a sim with neither cannot be aged.
                if (initialOutfit == null)
                {
                    initialCategory = OutfitCategories.Career;
                    initialOutfit = SimDescription.GetOutfit(OutfitCategories.Career, 0);
                    if (initialOutfit == null)
                    {
                        throw new ArgumentException("Invalid SimDesc used to age.");
                    }
                }
                // The updaters return true when they have already started building the model for
                // the outfit the sim is wearing. They also fill NewOutfits and may set
                // currentAgedOutfit.
                modelPreservedAtEnd = ((!SimDescription.IsHuman) ? UpdatePetOutfitsOnAgeUp(age, initialCategory, initialOutfit, ref currentAgedOutfit) : UpdateSimOutfitsOnAgeUp(age, initialCategory, initialOutfit, ref currentAgedOutfit));
                Sim sim = SimDescription.CreatedSim;
                // When a live sim exists and its worn outfit has an aged counterpart, the builder
                // is reloaded with that outfit, so the model built below matches what the sim will
                // wear.
                if (sim != null && currentAgedOutfit != null)
                {
                    SimBuilder.Clear();
                    OutfitUtils.SetOutfit(SimBuilder, currentAgedOutfit, SimDescription);
                    OutfitUtils.SynchronizeSimAndBuilderHairColorToOutfit(currentAgedOutfit, SimDescription, SimBuilder);
                    if (Abort)
                    {
                        throw new OperationCanceledException();
                    }
                    SimBuilder.Age = age;
                    // Yields a tick before the model build, re-checking Abort after each yield so
                    // a Stop issued in the meantime cancels before the build starts.
                    Simulator.Sleep(0u);
                    if (Abort)
                    {
                        throw new OperationCanceledException();
                    }
                    Simulator.Sleep(0u);
                    if (Abort)
                    {
                        throw new OperationCanceledException();
                    }
                    // Set before BuildModel so the model-load path is taken after the try, even if
                    // an exception follows.
                    modelPreservedAtEnd = true;
                    SimBuilder.BuildModel(1);
                }
            }
            catch (Exception exception1)
            {
                FailureException = exception1;
                Failed = true;
            }
            // A built model goes through FinishModelLoad, which also swaps outfits and waits for
            // the sim to show the new model. Otherwise only the outfit lists are replaced.
            if (modelPreservedAtEnd)
            {
                FinishModelLoad();
            }
            else
            {
                FinishOutfitSwap();
            }
            // From here SwapModel may proceed, and the aging manager is told it can start its
            // queue again.
            Done = true;
            AgingManager.Singleton.StartAgingQueue();
            // An aborted task destroys itself right away; Stop now takes its disposal branch
            // because Done is set.
            if (Abort)
            {
                Stop();
            }
            else
            {
                try
                {
                    // Otherwise the task stays alive, sleeping, until a ResetException wakes it.
                    // Execution then continues to the Future-skill step below.
                    Simulator.Sleep(uint.MaxValue);
                }
                catch (ResetException)
                {
                }
            }
            // A Future-trait child in the future world gets the Future skill added and then forced
            // up one level per loop pass until it reaches the skill's maximum level.
            if (GameUtils.IsFutureWorld() && SimDescription.Age == CASAgeGenderFlags.Child && SimDescription.HasTrait(TraitNames.FutureSim))
            {
                Skill skill = SimDescription.SkillManager.AddElement(SkillNames.Future);
                while (SimDescription.SkillManager.GetSkillLevel(SkillNames.Future) < skill.MaxSkillLevel)
                {
                    SimDescription.SkillManager.ForceGainPointsForLevelUp(SkillNames.Future);
                }
            }
        }

        private bool UpdateSimOutfitsOnAgeUp(CASAgeGenderFlags nextAge, OutfitCategories initialCategory, SimOutfit initialOutfit, ref SimOutfit currentAgedOutfit)
        {
            bool preserved = false;
            // Patterns are read from the original outfit before the builder is loaded, so they can
            // be re-injected after MakeAgeAppropriate swaps parts.
            Dictionary<BodyTypes, ColorInfo> bodyTypeToColorInfo = OutfitUtils.ExtractPatterns(initialOutfit);
            Simulator.Sleep(0u);
            if (Abort)
            {
                throw new OperationCanceledException();
            }
            Color[] hairColor = new Color[4];
            Color[] facialHairColor = new Color[4];
            Color eyebrowColor;
            Color bodyHairColor;
            // Elders get a random grey palette written into the description as dyes. Other ages
            // keep their genetic colors, which are re-applied after each outfit rebuild.
            if (nextAge == CASAgeGenderFlags.Elder)
            {
                // Entries 0 to 3 of the returned palette become the hair colors, entry 4 the
                // eyebrow and body hair color, and entries 5 to 8 the facial hair colors, so the
                // palette must have at least nine entries.
                Color[] color = Genetics.GetRandomElderHairColor();
                for (int i = 0; i < 4; i++)
                {
                    hairColor[i] = color[i];
                    facialHairColor[i] = color[i + 5];
                }
                eyebrowColor = color[4];
                bodyHairColor = color[4];
                GeneticColor[] hairGenetics = SimDescription.HairColors;
                for (int j = 0; j < 4; j++)
                {
                    hairGenetics[j].Dye = hairColor[j];
                    hairGenetics[j].UseDye = true;
                }
                // The modified colors are assigned back through the description's properties, so
                // the stored hair colors carry the dye.
                SimDescription.HairColors = hairGenetics;
                GeneticColor eyebrowColorGenetics = SimDescription.EyebrowColor;
                eyebrowColorGenetics.Dye = eyebrowColor;
                eyebrowColorGenetics.UseDye = true;
                SimDescription.EyebrowColor = eyebrowColorGenetics;
                GeneticColor bodyHairColorGenetics = SimDescription.BodyHairColor;
                bodyHairColorGenetics.Dye = bodyHairColor;
                bodyHairColorGenetics.UseDye = true;
                SimDescription.BodyHairColor = bodyHairColorGenetics;
                GeneticColor[] facialHairColorGenetics = SimDescription.FacialHairColors;
                for (int k = 0; k < 4; k++)
                {
                    facialHairColorGenetics[k].Dye = facialHairColor[k];
                    facialHairColorGenetics[k].UseDye = true;
                }
                SimDescription.FacialHairColors = facialHairColorGenetics;
            }
            else
            {
                for (int l = 0; l < 4; l++)
                {
                    hairColor[l] = SimDescription.HairColors[l].Genetic;
                    facialHairColor[l] = SimDescription.FacialHairColors[l].Genetic;
                }
                eyebrowColor = SimDescription.EyebrowColor.Genetic;
                bodyHairColor = SimDescription.BodyHairColor.Genetic;
            }
            // The original outfit is loaded, moved to the new age, then made age-appropriate. This
            // result becomes the base aged outfit and the source of hair and accessories for the
            // other outfits.
            OutfitUtils.SetOutfit(SimBuilder, initialOutfit, null);
            SimBuilder.Age = nextAge;
            if (Abort)
            {
                throw new OperationCanceledException();
            }
            OutfitUtils.MakeAgeAppropriate(SimBuilder, initialCategory, SimDescription);
            Simulator.Sleep(0u);
            if (Abort)
            {
                throw new OperationCanceledException();
            }
            // Aliens and plant sims skip the check in AddGeneticPart that drops hairstyles lacking
            // the tested category flag. Body hair is always checked.
            bool validForRandomOutfits = !SimDescription.IsAlien && !SimDescription.IsPlantSim;
            // Each genetic style key is passed through AddGeneticPart. That may swap the worn part
            // for an age-valid version, or clear the key when the part is not allowed.
            SimDescription.GeneticHairstyleKey = AddGeneticPart(SimDescription.GeneticHairstyleKey, nextAge, validForRandomOutfits);
            for (var i = 0; i < SimDescription.GeneticBodyhairStyleKeys.Length; i++)
            {
                SimDescription.GeneticBodyhairStyleKeys[i] = AddGeneticPart(SimDescription.GeneticBodyhairStyleKeys[i], nextAge, true);
            }
            OutfitUtils.InjectPatterns(SimBuilder, bodyTypeToColorInfo);
            OutfitUtils.InjectHairColor(SimBuilder, facialHairColor, BodyTypes.FacialHair);
            OutfitUtils.InjectHairColor(SimBuilder, hairColor, BodyTypes.Hair);
            OutfitUtils.InjectEyeBrowHairColor(SimBuilder, eyebrowColor);
            OutfitUtils.InjectBodyHairColor(SimBuilder, bodyHairColor);
            Simulator.Sleep(0u);
            if (Abort)
            {
                throw new OperationCanceledException();
            }
            // Caches the base aged outfit. It later replaces initialOutfit inside its category
            // list.
            var key = SimBuilder.CacheOutfit("Aging_" + SimDescription.FirstName + SimDescription.LastName + initialCategory.ToString());
            var simOutfit = new SimOutfit(key);
            // Despite its name, this variable holds the naked key of the base outfit's hair part,
            // or the invalid key when no hair is worn. Later rebuilds copy it into the other
            // outfits.
            var kInvalidResourceKey = ResourceKey.kInvalidResourceKey;
            var wornParts5 = SimBuilder.GetWornParts(BodyTypes.Hair);
            if (wornParts5.Count != 0)
            {
                kInvalidResourceKey = OutfitUtils.GetNakedKey(wornParts5[0]);
            }
            var wornParts6 = SimBuilder.GetWornParts(BodyTypes.Necklace, BodyTypes.Bracelet, BodyTypes.Ring, BodyTypes.RightRing, BodyTypes.LeftRing, BodyTypes.Earrings, BodyTypes.Choker, BodyTypes.Glasses);
            var dictionary = new Dictionary<ResourceKey, BodyTypes>();
            var fullBodyStyleKey = ResourceKey.kInvalidResourceKey;
            // Maps each worn accessory's naked key to its body type so the accessories can be
            // copied into every other rebuilt outfit. Add throws if two worn parts share a naked
            // key; that exception ends the build through the catch in Simulate.
            foreach (var part in wornParts6)
            {
                dictionary.Add(OutfitUtils.GetNakedKey(part), part.BodyType);
            }
            var wornParts7 = SimBuilder.GetWornParts(BodyTypes.Tail);
            if (wornParts7.Count != 0)
            {
                fullBodyStyleKey = OutfitUtils.GetNakedKey(wornParts7[0]);
            }
            var sim2 = SimDescription.CreatedSim;
            // When the sim is currently wearing the original outfit, its model is built now from
            // the base aged look, and Simulate will take the model-load path.
            if (sim2 != null && initialOutfit.Key == CASUtils.GetOutfitInGameObject(sim2.ObjectId))
            {
                preserved = true;
                SimBuilder.BuildModel(1);
            }
            SimOutfit simOutfit2 = null;
            if (SimDescription.IsMermaid)
            {
                // Mermaids get a colored scales outfit for the new age. It is merged over the full
                // body here and again in each rebuilt outfit further down.
                simOutfit2 = OccultMermaid.CreateColoredScalesOutfit(SimDescription, nextAge, SimDescription.Gender);
                if (simOutfit2 != null)
                {
                    SimBuilder.RemoveParts(BodyTypes.FullBody);
                    OutfitUtils.SetOutfit(SimBuilder, simOutfit2, SimDescription, 33554432ul);
                }
            }
            if (SimDescription.IsWerewolf)
            {
                // Werewolves get the human-form occult outfit for the new age merged into the base
                // builder.
                SimOutfit newOccultOutfitByAgeAndGender = OutfitUtils.GetNewOccultOutfitByAgeAndGender("Werewolf_Human", nextAge, SimDescription.Gender, ProductVersion.FreeTime);
                OutfitUtils.SetOutfit(SimBuilder, newOccultOutfitByAgeAndGender, this.SimDescription, 8388608ul);
            }
            OutfitCategories[] array = kCategoriesToRebuildDuringAgeUp;
            foreach (OutfitCategories outfitCategories in array)
            {
                // Each category's list is rebuilt from scratch. Null entries are skipped, and
                // toddler-or-younger werewolf outfits are left out of the list.
                NewOutfits[outfitCategories] = new List<SimOutfit>();
                foreach (SimOutfit simOutfit3 in SimDescription.GetOutfits(outfitCategories))
                {
                    SimOutfit item = simOutfit3;
                    if (simOutfit3 == null)
                    {
                        continue;
                    }
                    // Calling GetComponents here has no visible use of its result. The werewolf
                    // branch calls it again for the mask it tests.
                    simOutfit3.GetComponents();
                    // The original outfit is not rebuilt again. The cached base aged outfit takes
                    // its place.
                    if (simOutfit3 == initialOutfit)
                    {
                        item = simOutfit;
                    }
                    else if (SimDescription.IsMummy && simOutfit3.Parts.Length < 3)
                    {
                        item = OccultMummy.CreateMummyUniform(nextAge, SimDescription.Gender);
                    }
                    else if (SimDescription.IsWerewolf && outfitCategories == OutfitCategories.Werewolf)
                    {
                        if (SimDescription.ToddlerOrBelow)
                        {
                            continue;
                        }
                        SimDescription indexable = SimDescription;
                        ulong num2 = simOutfit3.GetComponents();
                        bodyTypeToColorInfo = OutfitUtils.ExtractPatterns(simOutfit3);
                        Simulator.Sleep(0u);
                        if (Abort)
                        {
                            throw new OperationCanceledException();
                        }
                        // The werewolf outfit is rebuilt on a cleared builder. When the tested
                        // bits of its component mask are clear, skin tone and morphs come from the
                        // base aged outfit instead of the werewolf outfit.
                        SimBuilder.Clear();
                        if ((num2 & 4611686018427387904ul) == 0ul)
                        {
                            SimBuilder.SkinTone = simOutfit.SkinToneKey;
                            SimBuilder.SkinToneIndex = simOutfit.SkinToneIndex;
                        }
                        if ((num2 & 2305843009213693952ul) == 0ul)
                        {
                            SimBuilder.MorphFat = simOutfit.MorphWeightA;
                            SimBuilder.MorphFit = simOutfit.MorphWeightB;
                            SimBuilder.MorphThin = simOutfit.MorphWeightC;
                            SimBuilder.MorphSpecial = simOutfit.MorphWeightD;
                        }
                        OutfitUtils.SetOutfit(SimBuilder, simOutfit3, indexable);
                        // A werewolf outfit with no hair gets the base outfit's hair, so the color
                        // extraction below has a hair part to read.
                        if (SimBuilder.GetWornParts(BodyTypes.Hair).Count < 1 && kInvalidResourceKey != ResourceKey.kInvalidResourceKey)
                        {
                            SimBuilder.AddPart(kInvalidResourceKey);
                        }
                        Color[] hairColors = OutfitUtils.ExtractHairColor(SimBuilder, BodyTypes.Hair);
                        Color[] facialHairColors = OutfitUtils.ExtractHairColor(SimBuilder, BodyTypes.FacialHair);
                        Color[] eyebrowColors = OutfitUtils.ExtractEyebrowColor(SimBuilder);
                        Color[] bodyHairColors = OutfitUtils.ExtractBodyHairColor(SimBuilder);
                        // Missing facial, eyebrow or body hair colors fall back to the hair
                        // colors. Index 0 of those arrays is then used for eyebrow and body hair,
                        // so the hair colors must be present.
                        if (facialHairColors == null)
                        {
                            facialHairColors = hairColors;
                        }
                        if (eyebrowColors == null)
                        {
                            eyebrowColors = hairColors;
                        }
                        if (bodyHairColors == null)
                        {
                            bodyHairColors = hairColors;
                        }
                        if (Abort)
                        {
                            throw new OperationCanceledException();
                        }
                        SimBuilder.Age = nextAge;
                        ResourceKey naked2 = ResourceKey.kInvalidResourceKey;
                        List<CASPart> wornParts3 = SimBuilder.GetWornParts(BodyTypes.Hair);
                        if (wornParts3.Count != 0)
                        {
                            naked2 = OutfitUtils.GetNakedKey(wornParts3[0]);
                        }
                        // Made age-appropriate as a Career outfit, keeping its own hair key rather
                        // than the base outfit's.
                        OutfitUtils.MakeAgeAppropriate(SimBuilder, OutfitCategories.Career, naked2, indexable);
                        OutfitUtils.InjectPatterns(SimBuilder, bodyTypeToColorInfo);
                        OutfitUtils.InjectHairColor(SimBuilder, facialHairColors, BodyTypes.FacialHair);
                        OutfitUtils.InjectHairColor(SimBuilder, hairColors, BodyTypes.Hair);
                        OutfitUtils.InjectEyeBrowHairColor(SimBuilder, eyebrowColors[0]);
                        OutfitUtils.InjectBodyHairColor(SimBuilder, bodyHairColors[0]);
                        Simulator.Sleep(0u);
                        if (Abort)
                        {
                            throw new OperationCanceledException();
                        }
                        ulong allWerewolfFlagsAsUlong = CASLogic.GetAllWerewolfFlagsAsUlong();
                        // Cached with all werewolf flags so the rebuilt outfit keeps its werewolf
                        // parts.
                        ResourceKey key2 = SimBuilder.CacheOutfit("Aging_" + SimDescription.FullName + outfitCategories.ToString(), allWerewolfFlagsAsUlong, false);
                        item = new SimOutfit(key2);
                    }
                    else
                    {
                        // The general case: reload the outfit, move it to the new age, and make it
                        // age-appropriate using the base hair key.
                        bodyTypeToColorInfo = OutfitUtils.ExtractPatterns(simOutfit3);
                        Simulator.Sleep(0u);
                        if (Abort)
                        {
                            throw new OperationCanceledException();
                        }
                        SimBuilder.Clear();
                        OutfitUtils.SetOutfit(SimBuilder, simOutfit3, SimDescription);
                        if (Abort)
                        {
                            throw new OperationCanceledException();
                        }
                        SimBuilder.Age = nextAge;
                        OutfitUtils.MakeAgeAppropriate(SimBuilder, outfitCategories, kInvalidResourceKey, SimDescription);
                        // With PropagateHairStyle set, the base outfit's hair and tail replace
                        // whatever this outfit had. Accessories are then always copied from the
                        // base.
                        if (SimDescription.PropagateHairStyle)
                        {
                            SimBuilder.RemoveParts(BodyTypes.Hair);
                            SimBuilder.AddPart(kInvalidResourceKey);
                            SimBuilder.RemoveParts(BodyTypes.Tail);
                            SimBuilder.AddPart(fullBodyStyleKey);
                        }
                        foreach (var part in dictionary)
                        {
                            SimBuilder.RemoveParts(part.Value);
                            SimBuilder.AddPart(part.Key);
                        }
                        // This outfit gets the same colors chosen earlier for the whole age
                        // change, including the elder dyes, so every outfit shares one hair color.
                        OutfitUtils.InjectHairColor(SimBuilder, facialHairColor, BodyTypes.FacialHair);
                        OutfitUtils.InjectHairColor(SimBuilder, hairColor, BodyTypes.Hair);
                        OutfitUtils.InjectEyeBrowHairColor(SimBuilder, eyebrowColor);
                        OutfitUtils.InjectBodyHairColor(SimBuilder, bodyHairColor);
                        Simulator.Sleep(0u);
                        if (Abort)
                        {
                            throw new OperationCanceledException();
                        }
                        Simulator.Sleep(0u);
                        if (Abort)
                        {
                            throw new OperationCanceledException();
                        }
                        if (SimDescription.IsPlantSim)
                        {
                            // Only the first career outfit rebuilt (while the Career list is still
                            // empty) asks the plant-sim update to convert all career outfits. The
                            // builder is passed by reference and may be replaced.
                            var makeAllCareerOutfitsPlantSims = outfitCategories == OutfitCategories.Career && NewOutfits[outfitCategories].Count == 0;
                            OccultPlantSim.UpdateSimBuilderForAgeUp(SimDescription, ref this.SimBuilder, nextAge, makeAllCareerOutfitsPlantSims);
                        }
                        else if (SimDescription.IsMermaid && simOutfit2 != null)
                        {
                            SimBuilder.RemoveParts(BodyTypes.FullBody);
                            OutfitUtils.SetOutfit(SimBuilder, simOutfit2, SimDescription, 33554432ul);
                        }
                        ResourceKey key3 = SimBuilder.CacheOutfit("Aging_" + SimDescription.FullName + outfitCategories.ToString());
                        item = new SimOutfit(key3);
                    }
                    NewOutfits[outfitCategories].Add(item);
                    // The first rebuilt outfit whose original key matches the outfit shown on the
                    // live sim becomes the outfit to swap in after aging.
                    if (sim2 != null && currentAgedOutfit == null && simOutfit3.Key == CASUtils.GetOutfitInGameObject(SimDescription.CreatedSim.ObjectId))
                    {
                        currentAgedOutfit = item;
                    }
                }
            }
            // The first rebuilt career outfit is the base for the career, martial-arts and
            // imaginary-friend uniforms. If none of those matched the worn outfit either, the sim
            // ends up in that career outfit.
            if (NewOutfits[OutfitCategories.Career].Count > 0)
            {
                var defaultCareerEverydayOutfit = NewOutfits[OutfitCategories.Career][0];
                ReconstructCareerOutfit(nextAge, sim2, defaultCareerEverydayOutfit, ref currentAgedOutfit);
                ReconstructMartialArtsOutfits(nextAge, sim2, defaultCareerEverydayOutfit, ref currentAgedOutfit);
                ReconstructImaginaryFriendOutfit(nextAge, sim2, defaultCareerEverydayOutfit, ref currentAgedOutfit);
                if (sim2 != null && currentAgedOutfit == null)
                {
                    currentAgedOutfit = defaultCareerEverydayOutfit;
                    mPostSwapCategory = OutfitCategories.Career;
                }
            }
            return preserved;
        }

        private bool UpdatePetOutfitsOnAgeUp(CASAgeGenderFlags nextAge, OutfitCategories initialCategory, SimOutfit initialOutfit, ref SimOutfit currentAgedOutfit)
        {
            bool modelPreservedAtEnd = false;
            // Pets follow the same base-outfit step as humans, without any hair color handling.
            // Elders also get MakePetElder on the builder.
            OutfitUtils.SetOutfit(SimBuilder, initialOutfit, null);
            SimBuilder.Age = nextAge;
            if (Abort)
            {
                throw new OperationCanceledException();
            }
            OutfitUtils.MakeAgeAppropriate(SimBuilder, initialCategory, SimDescription);
            Simulator.Sleep(0u);
            if (nextAge == CASAgeGenderFlags.Elder)
            {
                CASLogic.MakePetElder(SimBuilder);
            }
            if (Abort)
            {
                throw new OperationCanceledException();
            }
            var key = SimBuilder.CacheOutfit("Aging_" + SimDescription.FullName + initialCategory.ToString());
            var baseOutfit = new SimOutfit(key);
            var sim = SimDescription.CreatedSim;
            // As with humans, a pet currently wearing the original outfit has its model built now,
            // and Simulate takes the model-load path.
            if (sim != null && initialOutfit.Key == CASUtils.GetOutfitInGameObject(sim.ObjectId))
            {
                modelPreservedAtEnd = true;
                SimBuilder.BuildModel(1);
            }
            var kCategoriesToRebuild = kCategoriesToRebuildDuringCatDogAgeUp;
            // Horses rebuild their riding categories as well. Other pets rebuild only Everyday and
            // Career.
            if (SimDescription.IsHorse)
            {
                kCategoriesToRebuild = kCategoriesToRebuildDuringHorseAgeUp;
            }
            foreach (var category in kCategoriesToRebuild)
            {
                SetupNewPetOutfitForCategory(sim, initialOutfit, baseOutfit, nextAge, category, ref currentAgedOutfit);
            }
            // If no rebuilt outfit matched the worn one, a live pet falls back to its first career
            // outfit, shown in the Career category.
            if (((NewOutfits[OutfitCategories.Career].Count > 0) && (sim != null)) && (currentAgedOutfit == null))
            {
                currentAgedOutfit = NewOutfits[OutfitCategories.Career][0];
                mPostSwapCategory = OutfitCategories.Career;
            }
            return modelPreservedAtEnd;
        }

        private void SetupNewPetOutfitForCategory(Sim createdSim, SimOutfit initialOutfit, SimOutfit baseOutfit, CASAgeGenderFlags nextAge, OutfitCategories category, ref SimOutfit currentAgedOutfit)
        {
            // Replaces this category's list. The original outfit maps to the already cached base
            // outfit, and every other outfit is rebuilt at the new age.
            NewOutfits[category] = new List<SimOutfit>();
            foreach (SimOutfit simOutfit in SimDescription.GetOutfits(category))
            {
                SimOutfit item = simOutfit;
                if (simOutfit == initialOutfit)
                {
                    item = baseOutfit;
                }
                else
                {
                    SimBuilder.Clear();
                    OutfitUtils.SetOutfit(SimBuilder, simOutfit, SimDescription);
                    if (Abort)
                    {
                        throw new OperationCanceledException();
                    }
                    SimBuilder.Age = nextAge;
                    OutfitUtils.MakeAgeAppropriate(SimBuilder, category, SimDescription);
                    if (nextAge == CASAgeGenderFlags.Elder)
                    {
                        CASLogic.MakePetElder(SimBuilder);
                    }
                    Simulator.Sleep(0u);
                    if (Abort)
                    {
                        throw new OperationCanceledException();
                    }
                    var key = SimBuilder.CacheOutfit("Aging_" + SimDescription.FullName + category.ToString());
                    item = new SimOutfit(key);
                }
                NewOutfits[category].Add(item);
                // Only the first outfit in this call that matches the worn outfit is recorded, and
                // only while no earlier category has set currentAgedOutfit.
                if (((createdSim != null) && (currentAgedOutfit == null)) && (simOutfit.Key == CASUtils.GetOutfitInGameObject(createdSim.ObjectId)))
                {
                    currentAgedOutfit = item;
                }
            }
        }

        /// <summary>
        /// Returns the style key to keep on the description, possibly switching the worn part for
        /// an age-valid one. The invalid key passes straight through.
        /// </summary>
        private ResourceKey AddGeneticPart(ResourceKey key, CASAgeGenderFlags nextAge, bool testValidForRandom)
        {
            if (key != ResourceKey.kInvalidResourceKey)
            {
                var part = new CASPart(key);
                // When the check is requested and the part lacks the tested category flag, the key
                // is cleared. The first worn part of that body type is also removed, unless it
                // carries the flag, and missing Everyday parts are filled in.
                if ((part.Key != ResourceKey.kInvalidResourceKey) && testValidForRandom && ((part.CategoryFlags & 2097152) == 0))
                {
                    key = ResourceKey.kInvalidResourceKey;
                    // The loop only ever looks at the first worn part: both paths through its body
                    // break.
                    foreach (var part2 in SimBuilder.GetWornParts(part.BodyType))
                    {
                        if ((part2.CategoryFlags & 2097152) != 0)
                        {
                            break;
                        }
                        SimBuilder.RemovePart(part2);
                        OutfitUtils.AddMissingParts(SimBuilder, OutfitCategories.Everyday, true, SimDescription, false);
                        break;
                    }
                    return key;
                }
                // Walks up the part's parent chain while its age flags compare at or above the
                // target age. The first part that includes the target age replaces the worn parts
                // of that body type, and the original key is returned unchanged.
                while ((part.Key != ResourceKey.kInvalidResourceKey) && (part.Age >= nextAge))
                {
                    if ((part.Age & nextAge) == nextAge)
                    {
                        SimBuilder.RemoveParts(part.BodyType);
                        OutfitUtils.AddPartAndPreset(SimBuilder, part, false);
                        return key;
                    }
                    if (part.ParentKey == ResourceKey.kInvalidResourceKey)
                    {
                        return key;
                    }
                    var part3 = new CASPart(part.ParentKey);
                    // Each step must move to a parent with a strictly lower age value, so the walk
                    // cannot loop and stops at the first parent that is not lower.
                    if (part3.Age >= part.Age)
                    {
                        return key;
                    }
                    part = part3;
                }
            }
            return key;
        }

        private void ReconstructCareerOutfit(CASAgeGenderFlags nextOlderAge, Sim actor, SimOutfit everydayOutfit, ref SimOutfit currentAgedOutfit)
        {
            // A sim with no occupation keeps only the Career outfits rebuilt earlier.
            Occupation occupation = SimDescription.Occupation;
            if (occupation == null)
            {
                return;
            }
            SimOutfit uniform;
            // The normal uniform is looked up for the new age and current level. The auxiliary
            // uniform is only tried when this lookup succeeds.
            if (occupation.TryGetUniformForCurrentLevel(nextOlderAge, SimDescription.Gender, out uniform))
            {
                ApplyReconstructedOutfit(everydayOutfit, actor, uniform, OutfitCategories.CareerNormal, ref currentAgedOutfit);
                ReconstructAuxCareerOutfit(nextOlderAge, actor, everydayOutfit, ref currentAgedOutfit);
            }
        }

        private void ReconstructAuxCareerOutfit(CASAgeGenderFlags nextOlderAge, Sim actor, SimOutfit everydayOutfit, ref SimOutfit currentAgedOutfit)
        {
            ResourceKey resourceKey = ResourceKey.kInvalidResourceKey;
            // Firefighters get their level outfit for the new age. Any other sim is asked for a
            // lifeguard rescue outfit key, and an invalid key means no auxiliary outfit.
            ActiveFireFighter activeFireFighter = SimDescription.Occupation as ActiveFireFighter;
            if (activeFireFighter != null)
            {
                resourceKey = activeFireFighter.GetOutfitForCurrentLevel(nextOlderAge, SimDescription.IsFemale);
            }
            else
            {
                resourceKey = Lifeguard.GetRescueOutfitKey(SimDescription);
            }
            if (resourceKey != ResourceKey.kInvalidResourceKey)
            {
                SimOutfit simOutfit;
                if (!OutfitUtils.TryGenerateSimOutfit(resourceKey, out simOutfit))
                {
                	return;
                }
                ApplyReconstructedOutfit(everydayOutfit, actor, simOutfit, OutfitCategories.CareerAux, ref currentAgedOutfit);
            }
        }

        private void ApplyReconstructedOutfit(SimOutfit everydayOutfit, Sim actor, SimOutfit uniform, OutfitCategories category, ref SimOutfit currentAgedOutfit)
        {
            SimOutfit simOutfit;
            // Merges the uniform onto the rebuilt everyday base. On success the category holds
            // just this one outfit, replacing whatever the general rebuild put there.
            bool flag = OutfitUtils.TryApplyUniformToOutfit(everydayOutfit, uniform, SimDescription, "Aging.ApplyReconstructedOutfit", out simOutfit);
            if (flag)
            {
                List<SimOutfit> list = new List<SimOutfit>();
                list.Add(simOutfit);
                NewOutfits[category] = list;
                // The category's current outfits are searched, so a sim wearing its old uniform is
                // moved to the new one.
                IList outfits = SimDescription.GetOutfits(category);
                UpdateCurrentAgedOutfit(actor, simOutfit, outfits, ref currentAgedOutfit);
            }
        }

        private void ReconstructMartialArtsOutfits(CASAgeGenderFlags nextOlderAge, Sim actor, SimOutfit everydayOutfit, ref SimOutfit currentAgedOutfit)
        {
            MartialArts skill = SimDescription.SkillManager.GetSkill<MartialArts>(SkillNames.MartialArts);
            if (skill != null)
            {
                // Every uniform that merges successfully goes into the MartialArts list, in order.
                // If none merge, the category is left as it was.
                List<SimOutfit> simUniforms = skill.GetSimUniforms(nextOlderAge);
                if (simUniforms != null)
                {
                    SimOutfit simOutfit = null;
                    List<SimOutfit> list = null;
                    foreach (SimOutfit simOutfit2 in simUniforms)
                    {
                        SimOutfit item;
                        if (OutfitUtils.TryApplyUniformToOutfit(everydayOutfit, simOutfit2, SimDescription, "Aging.ReconstructMartialArtsOutfits", out item))
                        {
                            if (list == null)
                            {
                                list = new List<SimOutfit>();
                            }
                            list.Add(item);
                            simOutfit = item;
                        }
                    }
                    if (list != null)
                    {
                        NewOutfits[OutfitCategories.MartialArts] = list;
                        IList outfits = SimDescription.GetOutfits(OutfitCategories.MartialArts);
                        // If the sim is wearing any old martial-arts outfit, it is moved to the
                        // last uniform that merged.
                        UpdateCurrentAgedOutfit(actor, simOutfit, outfits, ref currentAgedOutfit);
                    }
                }
            }
        }

        private void ReconstructImaginaryFriendOutfit(CASAgeGenderFlags nextOlderAge, Sim actor, SimOutfit everydayOutfit, ref SimOutfit currentAgedOutfit)
        {
            OccultImaginaryFriend occultImaginaryFriend;
            if (OccultImaginaryFriend.TryGetOccultFromSim(actor, out occultImaginaryFriend))
            {
                string text;
                // The uniform is built from the friend's pattern for the new age. The out string
                // is its special-outfit name key.
                var simOutfit = OccultImaginaryFriend.CreateImaginaryFriendUniform(nextOlderAge, occultImaginaryFriend.Pattern, out text);
                if (simOutfit != null)
                {
                	List<SimOutfit> list;
                    // The outfit is appended to the Special list, which is created here if no
                    // earlier step made it.
                    if (!NewOutfits.TryGetValue(OutfitCategories.Special, out list))
                    {
                        list = new List<SimOutfit>();
                        NewOutfits[OutfitCategories.Special] = list;
                    }
                    list.Add(simOutfit);
                    // FinishOutfitSwap needs this key to add the outfit back as a special outfit.
                    SpecialOutfitKeys[simOutfit] = text;
                    IList outfits = SimDescription.GetOutfits(OutfitCategories.Special);
                    UpdateCurrentAgedOutfit(actor, simOutfit, outfits, ref currentAgedOutfit);
                }
            }
        }

        private void UpdateCurrentAgedOutfit(Sim actor, SimOutfit newOutfit, IList outfits, ref SimOutfit currentAgedOutfit)
        {
            // Returns without change when there is no live sim or new outfit, or when a current
            // aged outfit was already chosen, so the first match found wins.
            if (actor == null || newOutfit == null || outfits == null || currentAgedOutfit != null)
            {
                return;
            }
            ResourceKey outfitInGameObject = CASUtils.GetOutfitInGameObject(actor.ObjectId);
            foreach (SimOutfit outfit in outfits)
            {
                if (outfit.Key == outfitInGameObject)
                {
                    currentAgedOutfit = newOutfit;
                    break;
                }
            }
        }

        private void FinishModelLoad()
        {
            // A failed build ends with a reset instead of swapping to a model that may be
            // incomplete.
            if (Failed)
            {
                throw new ResetException();
            }
            CASUtils.SwapReadyCallback swap_callback = delegate
            {
                mbModelLoaded = true;
            };
            CASUtils.SwapReadyCallback outfit_callback = delegate
            {
                mbOutfitLoaded = true;
            };
            Sim createdSim = SimDescription.CreatedSim;
            // Without a live sim there is no model to swap in, so only the outfit lists are
            // replaced.
            if (createdSim == null)
            {
                FinishOutfitSwap();
                return;
            }
            if (mPostSwapCategory == OutfitCategories.None)
            {
                mPostSwapCategory = createdSim.GetCurrentOutfitCategoryFromOutfitInGameObject();
            }
            uint modelHandle = SimBuilder.ModelHandle;
            // The model swap is requested before the outfits are replaced, so the swap can load
            // while FinishOutfitSwap runs. The sim is only switched to its outfit after the swap
            // callback reports the model loaded.
            CASUtils.SetModelInGameObjectDelayed(modelHandle, createdSim.ObjectId, swap_callback);
            FinishOutfitSwap();
            // Polls once per tick until the callback sets the flag.
            while (!mbModelLoaded)
            {
                Simulator.Sleep(1u);
            }
            // The outfit switch must come after FinishOutfitSwap, because the category's new
            // outfits have to be on the description first.
            createdSim.SwitchToOutfitDelayed(mPostSwapCategory, outfit_callback);
            while (!mbOutfitLoaded)
            {
                Simulator.Sleep(1u);
            }
        }

        private void FinishOutfitSwap()
        {
            OutfitCategories[] array = (OutfitCategories[])Enum.GetValues(typeof(OutfitCategories));
            for (int i = 0; i < array.Length; i++)
            {
                OutfitCategories outfitCategories = array[i];
                // Enum values with no bits in this mask are skipped.
                if (((uint)outfitCategories & 1048575u) == 0u)
                {
                    continue;
                }
                int outfitCount = SimDescription.GetOutfitCount(outfitCategories);
                List<ResourceKey> list = new List<ResourceKey>(outfitCount);
                // Reading and removing index 0 each time shifts the remaining outfits down, so the
                // loop walks through every outfit in order and records its key.
                for (int j = 0; j < outfitCount; j++)
                {
                    SimOutfit outfit = SimDescription.GetOutfit(outfitCategories, 0);
                    if (outfitCategories == OutfitCategories.Special)
                    {
                        SimDescription.RemoveSpecialOutfit(SimDescription.GetSpecialOutfitKeyForIndex(0));
                    }
                    else
                    {
                        SimDescription.RemoveOutfit(outfitCategories, 0, outfit.Key != mPreservedKey);
                    }
                    list.Add(outfit.Key);
                }
                int num = 0;
                // Only categories with an entry in NewOutfits get outfits added back and keys
                // mapped.
                if (NewOutfits.TryGetValue(outfitCategories, out List<SimOutfit> value))
                {
                    foreach (SimOutfit item in value)
                    {
                        if (outfitCategories == OutfitCategories.Special)
                        {
                            SimDescription.AddSpecialOutfit(item, SpecialOutfitKeys[item]);
                        }
                        else
                        {
                            SimDescription.AddOutfit(item, outfitCategories, false);
                        }
                        // Old and new outfits are paired by position. For example, three old
                        // Everyday outfits and two rebuilt ones map old 0 to new 0 and old 1 to
                        // new 1.
                        if (num < outfitCount)
                        {
                            OldOutfitKeyToNewOutfitKeyMap[list[num]] = item.Key;
                        }
                        num++;
                    }
                    // Old outfits left over after pairing map to the category's first new outfit,
                    // or to the first rebuilt career outfit when the new list is empty. In the
                    // example, old 2 maps to new 0.
                    ResourceKey key = ((value.Count > 0) ? value[0].Key : NewOutfits[OutfitCategories.Career][0].Key);
                    for (; num < outfitCount; num++)
                    {
                        OldOutfitKeyToNewOutfitKeyMap[list[num]] = key;
                    }
                }
            }
        }

        public void SwapModel()
        {
            Sim createdSim = SimDescription.CreatedSim;
            // Yields to the sim until the task has set Done.
            while (!Done)
            {
                createdSim.WaitForExitReason(0f, ExitReason.Default);
            }
            // A failed build resets the caller rather than showing a partial swap.
            if (Failed)
            {
                throw new ResetException();
            }
            createdSim.DoOutfitDelayedSwap();
            SwapPending = false;
        }

        /// <summary>
        /// Before the build is done or has failed this only requests cancellation. After that it
        /// frees the builder and destroys the task object.
        /// </summary>
        public override void Stop()
        {
            // Simulate calls Stop itself after setting Done when Abort was requested, so an
            // aborted task also reaches this disposal path once its work has ended.
            if (Done || Failed)
            {
                if (SimBuilder != null)
                {
                    SimBuilder.Dispose();
                    SimBuilder = null;
                }
                Simulator.DestroyObject(base.ObjectId);
            }
            else
            {
                Abort = true;
            }
        }
    }
}
