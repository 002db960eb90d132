/*
 * Randomizes the look of a sim being edited in Create a Sim, and answers the editor's questions
 * about traits, personas, lifetime wishes, food and horse outfits. RandomizePet either builds a
 * pure breed from an outfit in sBreedOutfitDict and jitters its blends and curls, or builds a mutt
 * from random ears and mouth parts, region presets, a random coat and fur colours or blends. Coat
 * changes go through ExecuteRandomizeCoat, which gathers candidate coat keys and hands one to
 * ExecuteSetCoat, which writes curls, fur blends and underbody parts into the builder. The
 * instance methods work on mBuilder and set mbRandomizeDirty after changing it.
 */
using System;
using System.Collections;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI.CAS.CAP;
using Sims3.Metadata;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using System.Collections.Generic;

namespace Sims3.Gameplay.CAS
{
	public partial class CASLogic : IScriptLogic, 
		IHasScriptProxy, IPersistable, ICASModel
	{
        /// <summary>
        /// Returns the breed's localization key for a pure breed and an empty string for a mutt.
        /// The builder's species and age going in decide which breeds, parts, blends and colours
        /// can be picked. Every random choice is drawn from the given Random.
        /// </summary>
        public static string RandomizePet(SimBuilder builder, SimDescriptionCore simDescription, 
            Random random, float pureBreedChance)
        {
            //Store the original species and age
            CASAgeGenderFlags origSpecies = builder.Species;
            // Species and age are saved because applying a breed outfit can change them on the
            // builder; they are put back before the blends are adjusted.
            CASAgeGenderFlags origAge = builder.Age;

            //Remove all current CAS parts so we can randomize to new parts without conflict.
            List<BodyTypes> types = new List<BodyTypes>((BodyTypes[])Enum.GetValues(typeof(BodyTypes)));
            // Every body type except Naked is stripped, so the builder starts from a bare set of
            // parts.
            types.Remove(BodyTypes.Naked);
            builder.RemoveParts(types.ToArray());
            // Old blends are cleared too, so presets picked below are not mixed with the previous
            // face.
            builder.ClearBlends();

            // The breed table is loaded lazily and then kept in a static. ExecuteRandomizeCoat
            // reads sBreedOutfitDict without this check, so it depends on this load having
            // happened first.
            if (sBreedOutfitDict == null)
            {
                LoadPetBreedsXML();
            }

            ResourceKey lForPetsDefaultSkinTone = new ResourceKey(3067435768076268991ul, 55867754u, 0u);

            //Give an x% chance to generate a pure breed otherwise mutt 
            List<CASController.BreedOutfit> breedOutfits;
            // The pure-breed branch runs only if the roll beats pureBreedChance and the species
            // has a breed list. With a chance of 0.3, a roll of 0.25 picks a breed and a roll of
            // 0.6 makes a mutt. A species without a list always makes a mutt.
            if ((float)random.NextDouble() < pureBreedChance && sBreedOutfitDict.TryGetValue(builder.Species, out breedOutfits))
            {
                // The outfit list is copied before a removal, so the shared one kept in
                // sBreedOutfitDict keeps every breed for later calls.
                CASController.BreedOutfit lBreedOutfit = breedOutfits[random.Next(breedOutfits.Count)];
                // A create-a-pet breed is swapped out only once; the second pick is not checked
                // again.
                if (sCreatePetBreedOutfitNames.Contains(lBreedOutfit.BreedOutfitName))
                {
                    //We don't want to pull pure-bred create a pet breeds so remove it from the pool and keep trying other breeds.
                    breedOutfits = new List<CASController.BreedOutfit>(breedOutfits);
                    breedOutfits.Remove(lBreedOutfit);
                    lBreedOutfit = breedOutfits[random.Next(breedOutfits.Count)];
                }

                // The outfit key is built from the breed outfit's name, in the group for the EP6
                // product version.
                ResourceKey key = ResourceKey.CreateOutfitKey(lBreedOutfit.BreedOutfitName,
                    ResourceUtils.ProductVersionToGroupId(ProductVersion.EP6));
                SimOutfit outfit = new SimOutfit(key);
                OutfitUtils.SetOutfit(builder, outfit, simDescription);
                // The skin tone is reset after the outfit is applied, so it overrides whatever
                // tone the outfit set.
                builder.SkinTone = lForPetsDefaultSkinTone;

                //Restore the species and age before setting blends.
                if (builder.Species != origSpecies)
                {
                    builder.Species = origSpecies;
                }
                if (builder.Age != origAge)
                {
                    builder.Age = origAge;
                }
                // Each blend the breed outfit left on the builder is moved by a random amount
                // within its delta.
                IDictionary blends = builder.GetFacialBlends();
                foreach (DictionaryEntry entry in blends)
                {
                    ResourceKey blendKey = (ResourceKey)entry.Key;
                    float amount = (float)entry.Value;
                    // Blends with this type id are fur blends and use the fur delta; all other
                    // blends use the general breed delta.
                    if (blendKey.TypeId == 0x93D84841u)
                    {
                        amount -= kPureBreedFurBlendChangeDelta;
                        // The subtraction and the addition of r times twice the delta give a
                        // uniform value in the range of the amount plus or minus the delta. If the
                        // delta were 0.1, an amount of 0.3 becomes a value from 0.2 up to 0.4.
                        amount += (float)random.NextDouble() * 2.0f * kPureBreedFurBlendChangeDelta;
                    }
                    else
                    {
                        amount -= kPureBreedBlendChangeDelta;
                        amount += (float)random.NextDouble() * 2.0f * kPureBreedBlendChangeDelta;
                    }
                    // A value that falls below zero is clamped to zero, so the range is cut at
                    // zero for small amounts.
                    amount = Math.Max(amount, 0);//Can't be negative
                    builder.SetFacialBlend(blendKey, amount);
                }

                // Horses skip the curl jitter, so their curl values stay as the outfit set them.
                if (builder.Species != CASAgeGenderFlags.Horse)
                {
                    //Change the number of curls +/- delta
                    float numCurls = builder.NumCurls;
                    numCurls -= kPureBreedNumCurlsChangeDelta;
                    numCurls += (float)random.NextDouble() * 2.0f * kPureBreedNumCurlsChangeDelta;
                    numCurls = Math.Max(numCurls, 0);//Can't be negative
                    builder.NumCurls = numCurls;

                    //Change the size of curls +/- delta
                    float curlRadius = builder.CurlPixelRadius;
                    curlRadius -= kPureBreedCurlSizeChangeDelta;
                    curlRadius += (float)random.NextDouble() * 2.0f * kPureBreedCurlSizeChangeDelta;
                    curlRadius = Math.Max(curlRadius, 0);
                    builder.CurlPixelRadius = curlRadius;
                }

                //Coat
                List<ResourceKey> coatKeys = lBreedOutfit.CoatKeys;
                int numCoatKeys = coatKeys.Count;
                if (numCoatKeys > 0)
                {
                    // One of the breed's coats is chosen uniformly; a breed with no coat keys
                    // keeps the coat from its outfit.
                    ResourceKey coatKey = coatKeys[random.Next(numCoatKeys)];
                    SimOutfit coatOutfit = new SimOutfit(coatKey);
                    ExecuteSetCoat(builder, coatOutfit);
                }
                if (origAge == CASAgeGenderFlags.Elder)
                {
                    // Elder styling is applied after the coat, so it works on the final coat.
                    MakePetElder(builder);
                }
                // The outfit is then made fit for the sim's age in the Everyday category before
                // the coat is validated.
                OutfitUtils.MakeAgeAppropriate(builder, OutfitCategories.Everyday, simDescription);
                OutfitUtils.ValidatePetCoat(builder,"Random pet: purebreed: " + Localization.LocalizeString(lBreedOutfit.BreedLocKey));
                return lBreedOutfit.BreedLocKey;
            }
            else//MUTT!!
            {
                // Mutts keep the default skin tone and get a uniformly random tone index in [0,
                // 1).
                builder.SkinTone = lForPetsDefaultSkinTone;
                builder.SkinToneIndex = (float)random.NextDouble();

                {
                    List<CASPart> partsBody = new List<CASPart>();
                    List<CASPart> partsUnderbody = new List<CASPart>();

                    // Every CAS part is scanned once, sorting ears parts into partsBody and mouth
                    // parts into partsUnderbody.
                    foreach (CASPart part in new PartSearch())
                    {
                        //Don't use a part that we haven't purchased.
                        if ((part.CategoryFlags & 0x1000000u) != 0)
                        {
                            SimDescription description = simDescription as SimDescription;
                            // A flagged part is skipped when the sim has no household or its
                            // household's wardrobe lacks the part. When simDescription is not a
                            // SimDescription, the part is kept.
                            if (description != null && (description.Household == null || !description.Household.WardrobeHasPart(part)))
                            {
                                continue;
                            }
                        }

                        if (OutfitUtils.PartMatchesSim(builder, 1u, part))
                        {
                            if (part.BodyType == BodyTypes.Ears)
                            {
                                partsBody.Add(part);
                            }
                            else if (part.BodyType == BodyTypes.FaceMouth)
                            {
                                partsUnderbody.Add(part);
                            }
                        }
                    }

                    // Either list can be empty, in which case that body type is left to
                    // AddMissingParts.
                    if (partsBody.Count > 0)
                    {
                        OutfitUtils.AddPartAndPreset(builder, partsBody[random.Next(partsBody.Count)], true);
                    }

                    if (partsUnderbody.Count > 0)
                    {
                        OutfitUtils.AddPartAndPreset(builder, partsUnderbody[random.Next(partsUnderbody.Count)], true);
                    }

                    // AddMissingParts fills in any other Everyday parts the sim still lacks after
                    // the two random picks.
                    OutfitUtils.AddMissingParts(builder, OutfitCategories.Everyday, true, simDescription, false);
                }

                //Pick a presets for each of these parts
                FacialBlend.PresetFacialRegions[] lBlendPickers = new FacialBlend.PresetFacialRegions[]
                {
                    FacialBlend.PresetFacialRegions.REGION_0,
                    FacialBlend.PresetFacialRegions.REGION_1_11,
                    FacialBlend.PresetFacialRegions.REGION_8,
                    FacialBlend.PresetFacialRegions.REGION_12,
                    FacialBlend.PresetFacialRegions.REGION_7
                };
                // For each region, one preset is picked uniformly and all its blends are written
                // at the preset's amounts; regions without presets are skipped. A later region
                // overwrites a key an earlier one set.
                foreach (FacialBlend.PresetFacialRegions region in lBlendPickers)
                {
                    //Get all the blends for these region.
                    ArrayList lPresetBlendsForRegion = OutfitUtils.GetPresetBlendsForRegion(region, builder.Species);
                    int lPresetsCount = lPresetBlendsForRegion.Count;
                    if (lPresetBlendsForRegion.Count > 0)
                    {
                        CompoundBlend lSelectedPreset = lPresetBlendsForRegion[random.Next(lPresetsCount)] as CompoundBlend;
                        foreach (CompoundBlend.BlendInfo lCompoundBlendInfo in lSelectedPreset.Blends)
                        {
                            FacialBlend blend = new FacialBlend(lCompoundBlendInfo.key);
                            builder.SetFacialBlend(lCompoundBlendInfo.key, lCompoundBlendInfo.amount);
                        }
                    }
                }

                #region Color/Coat
                // Passing true keeps the coat choice to the colour-only pool described in
                // ExecuteRandomizeCoat.
                ExecuteRandomizeCoat(builder, random, true);

                // Horses are coloured by injecting hair colours; other species get random fur
                // blends and curls instead.
                if (builder.Species == CASAgeGenderFlags.Horse)
                {
                    //Get possible selections
                    List<ColorInfo> lHairColorsCollection = new List<ColorInfo>();
                    {
                        // Only colours whose usage subcategory is Dog_Pedigree enter the pool, for
                        // horses as well.
                        KeySearch lKeySearch = new KeySearch(0x3A65AF29u);
                        foreach (ResourceKey colorKey in lKeySearch)
                        {
                            ColorInfo nextColor = ColorInfo.FromResourceKey(colorKey);
                            if (nextColor.UsageSubCategory == ColorInfo.eUsageSubCategory.Dog_Pedigree)
                            {
                                lHairColorsCollection.Add(nextColor);
                            }
                        }
                    }
                    int numHairColors = lHairColorsCollection.Count;
                    if (numHairColors > 0)
                    {
                        // The three layers are picked independently, so they can match or differ.
                        Color[] baseHairColors = lHairColorsCollection[random.Next(numHairColors)].Colors;
                        Color[] rootHairColors = lHairColorsCollection[random.Next(numHairColors)].Colors;
                        Color[] outlineHairColors = lHairColorsCollection[random.Next(numHairColors)].Colors;

                        //Elders may get elder hair colors instead.
                        if ((builder.Age == CASAgeGenderFlags.Elder) && (float)random.NextDouble() <= kRandomElderGrayHair)
                        {
                            // When an elder's roll is at or below kRandomElderGrayHair, all three
                            // layers are replaced by elder colours.
                            baseHairColors = Genetics.GetRandomElderHairColor();
                            rootHairColors = Genetics.GetRandomElderHairColor();
                            outlineHairColors = Genetics.GetRandomElderHairColor();
                        }

                        // Each colour set is written to its own fur layer: base, shadow and
                        // outline.
                        OutfitUtils.InjectHairColor(builder, baseHairColors, BodyTypes.FurBase);
                        OutfitUtils.InjectHairColor(builder, rootHairColors, BodyTypes.FurShadow);
                        OutfitUtils.InjectHairColor(builder, outlineHairColors, BodyTypes.FurOutline);
                    }
                }
                else
                {
                    //Fur blends
                    List<FacialBlend> lFurBlends = new List<FacialBlend>();
                    KeySearch lKeySearch = new KeySearch(0x93D84841u);
                    foreach (ResourceKey colorKey in lKeySearch)
                    {
                        FacialBlend blend = new FacialBlend(colorKey);
                        // Only fur blends that FurBlendFitsSpecies accepts for this species and
                        // age are candidates.
                        if (FurBlendFitsSpecies(blend, builder.Species, builder.Age))
                        {
                            lFurBlends.Add(blend);
                        }
                    }
                    int lNumFurBlends = lFurBlends.Count;
                    if (lNumFurBlends > 0)
                    {
                        FacialBlend baseBlend = lFurBlends[random.Next(lNumFurBlends)];
                        if (baseBlend != null)
                        {
                            // The base blend is taken out of the list so the second pick cannot
                            // land on the same key and overwrite it.
                            lFurBlends.Remove(baseBlend);//to prevent clobbering
                            // The base blend gets 0.5 plus half a roll, so a roll of 0.4 gives
                            // 0.7; the range is [0.5, 1.0).
                            builder.SetFacialBlend(baseBlend.GetKey(), ((float)random.NextDouble() * 0.50f) + 0.50f);//between 50-100%
                            // This tests the count taken before the removal, so at least one blend
                            // remains to pick from. The second blend gets half a roll, in [0,
                            // 0.5).
                            if (lNumFurBlends > 1)
                            {
                                FacialBlend blend3 = lFurBlends[(random.Next(lFurBlends.Count))];
                                if (blend3 != null)
                                {
                                    builder.SetFacialBlend(blend3.GetKey(), ((float)random.NextDouble() * 0.50f));//between 0-50%
                                }
                            }
                        }
                    }

                    //Curl amount/sizing
                    builder.NumCurls = kMinMuttNumCurls + ((float)random.NextDouble() * (kMaxMuttNumCurls - kMinMuttNumCurls));
                    // Like the curl count above, the curl size is uniform between its mutt minimum
                    // and maximum constants.
                    builder.CurlPixelRadius = kMinMuttCurlSize + ((float)random.NextDouble() * (kMaxMuttCurlSize - kMinMuttCurlSize));
                }
                if (origAge == CASAgeGenderFlags.Elder)
                {
                    // Elder styling comes last for mutts too, after the coat and fur are set.
                    MakePetElder(builder);
                }
                OutfitUtils.ValidatePetCoat(builder,"Random pet: mutt");
                return string.Empty;
            }
        #endregion
        }

        private static void ExecuteRandomizeCoat(SimBuilder builder, Random random)
        {
            // Defaults to the full pool, where the coat itself may change and not just its colour.
            ExecuteRandomizeCoat(builder, random, false);
        }

        //Randomizes the coat.  If colorOnly is true, then it forces the same coat so only the color changes.
        private static void ExecuteRandomizeCoat(SimBuilder builder, Random random, bool colorOnly)
        {
            // Candidate keys are gathered from the breed outfits first, then from a key search; a
            // duplicate is never added twice.
            List<ResourceKey> coatKeys = new List<ResourceKey>();
            
            #region Gather all relevent coats
            CASAgeGenderFlags speciesFlag = builder.Species;
            List<CASController.BreedOutfit> breedOutfits;
            // In colour-only mode dogs and little dogs share one pool, so either can take a coat
            // from both breed tables.
            if (colorOnly)
            {
                //Exception for dogs and little dogs since for them we only want to change the color and texture of the coat not the coat itself.
                if (speciesFlag == CASAgeGenderFlags.LittleDog || speciesFlag == CASAgeGenderFlags.Dog)
                {
                    sBreedOutfitDict.TryGetValue(CASAgeGenderFlags.Dog, out breedOutfits);
                    CAPCoat.AddBreedCoats(coatKeys, breedOutfits);
                    sBreedOutfitDict.TryGetValue(CASAgeGenderFlags.LittleDog, out breedOutfits);
                    CAPCoat.AddBreedCoats(coatKeys, breedOutfits);
                }
                else
                {
                    sBreedOutfitDict.TryGetValue(speciesFlag, out breedOutfits);
                    CAPCoat.AddBreedCoats(coatKeys, breedOutfits);
                }
            }
            else//All color and coats
            {
                sBreedOutfitDict.TryGetValue(speciesFlag, out breedOutfits);
                CAPCoat.AddBreedCoats(coatKeys, breedOutfits);
            }

            //Add all the xml coats
            {
                KeySearch coatSearch = new KeySearch(0xDEA2951Cu);
                foreach (ResourceKey key in coatSearch)
                {
                    if (!coatKeys.Contains(key))
                    {
                        // A key with instance id 1 is never a candidate.
                        if (key.InstanceId != 1u)
                        {
                            if (colorOnly)
                            {
                                if (speciesFlag == CASAgeGenderFlags.LittleDog ||
                                    speciesFlag == CASAgeGenderFlags.Dog)
                                {
                                    // The key's group id, masked with 0xCF00, is compared with the
                                    // species flag to see which species the coat is for.
                                    CASAgeGenderFlags keySpecies = (CASAgeGenderFlags)(key.GroupId & 0xCF00u);
                                    if (keySpecies != CASAgeGenderFlags.LittleDog && keySpecies != CASAgeGenderFlags.Dog)
                                    {
                                        // In colour-only mode, a dog or little dog rejects coats
                                        // of any other species and takes coats of either dog
                                        // species.
                                        continue;
                                    }
                                    else
                                    {
                                        coatKeys.Add(key);
                                        continue;
                                    }
                                }
                            }
                            // For any other case, the masked group must equal the builder's
                            // species flag exactly.
                            if ((key.GroupId & 0xCF00u) == (uint)speciesFlag)
                            {
                                coatKeys.Add(key);
                            }
                        }
                    }
                }
            }
            #endregion

            //Pick a random coat
            int lNumCoats = coatKeys.Count;
            // When no coat matches, the builder's coat is left unchanged.
            if (lNumCoats > 0)
            {
                SimOutfit coatOutfit = new SimOutfit(coatKeys[random.Next(coatKeys.Count)]);
                // colorOnly is passed on, so in that mode the new coat's curls and fur blends are
                // not applied.
                ExecuteSetCoat(builder, coatOutfit, colorOnly);
            }
        }

        //Sets the coat.
        public static void ExecuteSetCoat(SimBuilder builder, SimOutfit coat)
        {
            // Applies the coat with its curls and fur blends as well as its parts.
            ExecuteSetCoat(builder, coat, false);
        }
        
        //Sets the coat to the specified preset.  If colorationOnly is true, then don't change the blends or curls etc.
        public static void ExecuteSetCoat(SimBuilder builder, SimOutfit coat, bool colorationOnly)
        {
            //Set the number of curls/curlRadius
            if (!colorationOnly)
            {
                // The curl count and radius are copied from the coat as they are, not jittered.
                builder.NumCurls = coat.NumCurls;

                builder.CurlPixelRadius = coat.CurlPixelRadius;

                //Clear out fur blends
                IDictionary blends = builder.GetFacialBlends();
                // Every fur blend on the builder is first set to zero, so blends the new coat does
                // not name do not carry over from the old one.
                foreach (DictionaryEntry entry in blends)
                {
                    ResourceKey key2 = (ResourceKey)entry.Key;
                    if (key2.TypeId == 0x93D84841u)
                    {
                        builder.SetFacialBlend(key2, 0.0f);
                    }
                }

                //Make sure our new fur blends are set.
                SimOutfit.BlendInfo[] lBlendInfo = coat.Blends;
                // Only the coat's fur blends are applied; its other blends are ignored.
                foreach (SimOutfit.BlendInfo info in lBlendInfo)
                {
                    SimOutfit.BlendInfo lCurrentBlendInfo = info;
                    if (lCurrentBlendInfo.key.TypeId == 0x93D84841u)
                    {
                        builder.SetFacialBlend(lCurrentBlendInfo.key, lCurrentBlendInfo.amount);
                    }
                }
            }

            //Remove underbody (coat parts)
            List<CASPart> lRemoveParts = new List<CASPart>();
            // Underbody parts are collected first and removed afterwards, so builder.Parts is not
            // changed while it is being enumerated.
            foreach (CASPart lRemovePart in builder.Parts)
            {
                // Underbody parts carrying the 0x1000000 category flag are kept; every other
                // underbody part is removed.
                if (lRemovePart.BodyType == BodyTypes.Underbody && (lRemovePart.CategoryFlags & 0x1000000u) == 0)
                {
                    lRemoveParts.Add(lRemovePart);
                }
            }
            foreach (CASPart part in lRemoveParts)
            {
                builder.RemovePart(part);
            }

            //Set the new coat.
            foreach (CASPart lPart in coat.Parts)
            {
                // Only the coat's skin overlay and underbody parts are added; its other parts are
                // ignored.
                if (lPart.BodyType == BodyTypes.BodySkinOverlay || lPart.BodyType == BodyTypes.Underbody)
                {
                    if (lPart.BodyType == BodyTypes.BodySkinOverlay)
                    {
                        //This makes sure that if myPreset is a cat or dog coat and your builder was a horse (which have a body skin overlay), you won't get your underbody set as the BodySkinOverlay part.
                        builder.RemoveParts(new[] { BodyTypes.BodySkinOverlay });
                    }
                    // A part that fails PartMatchesSim for this builder is skipped, along with its
                    // preset.
                    if (OutfitUtils.PartMatchesSim(builder, 2u, lPart))
                    {
                        builder.AddPart(lPart);
                        //Add any coat presets.
                        string lPreset = coat.GetPartPreset(lPart.Key);
                        // If the coat stores no preset for the part, one is loaded as an XML
                        // string from a key made from the part's base key instance and group.
                        if (lPreset == null)
                        {
                            ResourceKey lBaseKey = OutfitUtils.BaseKeyFromResourceKey(lPart.Key);
                            ResourceKey resourceKey = new ResourceKey((ulong)lBaseKey.InstanceId, 53690476u, lBaseKey.GroupId);
                            lPreset = Simulator.LoadXMLString(resourceKey);
                        }
                        // The preset is recorded on the part only if applying it succeeded.
                        if (lPreset != null && CASUtils.ApplyPresetToPart(builder, lPart, lPreset))
                        {
                            builder.SetPartPreset(lPart.Key, null, lPreset);
                        }
                    }
                }
            }
            // The coat is validated every time, labelled with the coat's key.
            OutfitUtils.ValidatePetCoat(builder,"ExecuteSetCoat:" + coat.Key);
        }

		/// <summary>
		/// Every body blend in mFacialBlends gets a value in [-0.75, 0.75).
		/// </summary>
		public void RandomizeBodyShape()
		{
			foreach (FacialBlend current in this.mFacialBlends)
			{
				if (current.IsBodyBlend())
				{
					this.mBuilder.SetFacialBlend(current.GetKey(), (float)RandomGen.NextDouble() * 1.5f - 0.75f);
				}
			}
			// One roll in [-1, 1) sets either fat or thin, never both. A roll of -0.4 gives fat 0
			// and thin 0.4; a roll of 0.6 gives fat 0.6 and thin 0.
			float num = (float)(RandomGen.NextDouble() * 2.0 - 1.0);
			if (num < 0f)
			{
				this.mBuilder.MorphFat = 0f;
				this.mBuilder.MorphThin = -num;
			}
			else
			{
				this.mBuilder.MorphFat = num;
				this.mBuilder.MorphThin = 0f;
			}
			this.mBuilder.MorphFit = (float)RandomGen.NextDouble();
			// Two secondary normal map weights, indices 0 and 1, each get an independent value
			// from the same generator.
			for (uint num2 = 0u; num2 < 2u; num2 += 1u)
			{
				this.mBuilder.SetSecondaryNormalMapWeight(num2, (float)RandomGen.NextDouble());
			}
			this.mbRandomizeDirty = true;
		}

		/// <summary>
		/// A coin flip picks the half of the range above or below the midpoint, and the result
		/// always stays between min and max.
		/// </summary>
		private float GetFilteredFloat(float min, float max)
		{
			// num is the midpoint of the range. Values cluster at the ends because 1 - r² tends to
			// stay close to 1.
			float num = (max + min) / 2f;
			// Worked through with min 0 and max 10: the midpoint is 5. A roll of 0.5 gives 1 -
			// 0.25 = 0.75, so heads returns 8.75 and tails returns 1.25.
			float num2 = RandomUtil.GetFloat(1f);
			if (RandomUtil.CoinFlip())
			{
				return num + (1f - num2 * num2) * (max - num);
			}
			return num + (1f - num2 * num2) * (min - num);
		}

		/// <summary>
		/// Picks one preset from each of four face regions and returns every blend of that preset
		/// with its stored amount. Nothing is written to the builder here.
		/// </summary>
		public List<CASLogic.BlendAmount> GetRandomBlendAmounts()
		{
			List<CASLogic.BlendAmount> list = new List<CASLogic.BlendAmount>();
			FacialBlend.PresetFacialRegions[] array = new FacialBlend.PresetFacialRegions[]
			{
				FacialBlend.PresetFacialRegions.REGION_10,
				FacialBlend.PresetFacialRegions.REGION_20,
				FacialBlend.PresetFacialRegions.REGION_21,
				FacialBlend.PresetFacialRegions.REGION_22
			};
			for (int i = 0; i < array.Length; i++)
			{
				// A region with no presets for the builder's species adds nothing to the list.
				ArrayList presetBlendsForRegion = GetPresetBlendsForRegion(array[i], this.mBuilder.Species);
				int count = presetBlendsForRegion.Count;
				if (presetBlendsForRegion.Count > 0)
				{
					CompoundBlend compoundBlend = presetBlendsForRegion[RandomUtil.GetInt(count - 1)] as CompoundBlend;
					CompoundBlend.BlendInfo[] blends = compoundBlend.Blends;
					for (int j = 0; j < blends.Length; j++)
					{
						CompoundBlend.BlendInfo blendInfo = blends[j];
						FacialBlend blend = new FacialBlend(blendInfo.key);
						CASLogic.BlendAmount item = new CASLogic.BlendAmount(blend, blendInfo.amount);
						list.Add(item);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Writes the random face blends, skipping any that are body blends, then gives the mouth
		/// part a random preset of its own.
		/// </summary>
		public void RandomizeFace()
		{
			List<CASLogic.BlendAmount> lst = this.GetRandomBlendAmounts();
			foreach (CASLogic.BlendAmount current in lst)
			{
				if (!current.blend.IsBodyBlend())
				{
					ExecuteSetBlendAmount(current.blend, current.amount);
				}
			}
			// The first worn mouth part is the one that gets a random preset chosen by index from
			// its own preset count.
			List<CASPart> wornParts = this.GetWornParts(BodyTypes.FaceMouth);
			CASPart part = wornParts[0];
			uint num = CASUtils.PartDataNumPresets(part.Key);
			string strXML = CASUtils.PartDataGetPreset(part.Key, (uint)RandomUtil.GetInt((int)num - 1));
			OutfitUtils.ApplyPresetStringToPart(this.mBuilder, part, strXML);
			this.mbRandomizeDirty = true;
		}

		/// <summary>
		/// Uses the same five regions RandomizePet uses for mutts and returns the blends without
		/// writing them.
		/// </summary>
		public List<CASLogic.BlendAmount> GetRandomPetBlendAmounts()
		{
			List<CASLogic.BlendAmount> list = new List<CASLogic.BlendAmount>();
			FacialBlend.PresetFacialRegions[] array = new FacialBlend.PresetFacialRegions[]
			{
				FacialBlend.PresetFacialRegions.REGION_0,
				FacialBlend.PresetFacialRegions.REGION_1_11,
				FacialBlend.PresetFacialRegions.REGION_8,
				FacialBlend.PresetFacialRegions.REGION_12,
				FacialBlend.PresetFacialRegions.REGION_7
			};
			for (int i = 0; i < array.Length; i++)
			{
				ArrayList presetBlendsForRegion = GetPresetBlendsForRegion(array[i], this.mBuilder.Species);
				int count = presetBlendsForRegion.Count;
				if (presetBlendsForRegion.Count > 0)
				{
					CompoundBlend compoundBlend = presetBlendsForRegion[RandomUtil.GetInt(count - 1)] as CompoundBlend;
					CompoundBlend.BlendInfo[] blends = compoundBlend.Blends;
					for (int j = 0; j < blends.Length; j++)
					{
						CompoundBlend.BlendInfo blendInfo = blends[j];
						FacialBlend blend = new FacialBlend(blendInfo.key);
						CASLogic.BlendAmount item = new CASLogic.BlendAmount(blend, blendInfo.amount);
						list.Add(item);
					}
				}
			}
			return list;
		}

		public bool CurrentSimHasJumpingOutfit()
		{
			// True only when editing an existing horse whose Jumping skill element has a jump
			// outfit. The `is` test turns a missing skill into false.
			if (this.mSimDescEditExisting != null && this.mSimDescEditExisting.Species == CASAgeGenderFlags.Horse && this.mSimDescEditExisting.SkillManager.GetElement(SkillNames.Jumping) is Jumping && ((Jumping)this.mSimDescEditExisting.SkillManager.GetElement(SkillNames.Jumping)).HasJumpOutfit)
			{
				return true;
			}
			return false;
		}

		public bool CurrentSimHasRacingOutfit()
		{
			// Same shape as the jumping check, but for the Racing skill and its racing saddle
			// outfit.
			if (this.mSimDescEditExisting != null && this.mSimDescEditExisting.Species == CASAgeGenderFlags.Horse && this.mSimDescEditExisting.SkillManager.GetElement(SkillNames.Racing) is Racing && ((Racing)this.mSimDescEditExisting.SkillManager.GetElement(SkillNames.Racing)).HasRacingSaddleOutfit)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only visible dictionary traits are returned.
		/// </summary>
		public List<ITraitEntryInfo> GetDictionaryTraits()
		{
			List<ITraitEntryInfo> list = new List<ITraitEntryInfo>();
			foreach (Trait current in TraitManager.GetDictionaryTraits)
			{
				if (current.IsVisible)
				{
					list.Add(current);
				}
			}
			return list;
		}

		/// <summary>
		/// Returns every dictionary trait that shares one of the extra set numbers of the given
		/// traits, in dictionary order, followed by any given traits not already in the result.
		/// </summary>
		public List<ITraitEntryInfo> GetTraitsOfSets(ITraitEntryInfo[] sets)
		{
			List<int> list = new List<int>();
			for (int i = 0; i < sets.Length; i++)
			{
				ITraitEntryInfo iTraitEntryInfo = sets[i];
				// Unknown traits and traits without additional set numbers add no set numbers.
				Trait traitFromDictionary = TraitManager.GetTraitFromDictionary((TraitNames)iTraitEntryInfo.TraitGuid);
				if (traitFromDictionary != null && traitFromDictionary.AdditionalSetNumbers != null)
				{
					list.AddRange(traitFromDictionary.AdditionalSetNumbers);
				}
			}
			List<ITraitEntryInfo> list2 = new List<ITraitEntryInfo>();
			foreach (Trait current in TraitManager.GetDictionaryTraits)
			{
				foreach (int current2 in list)
				{
					if (current.IsSet(current2))
					{
						list2.Add(current);
						// The break keeps a trait from being added once per matching set.
						break;
					}
				}
			}
			for (int j = 0; j < sets.Length; j++)
			{
				ITraitEntryInfo item = sets[j];
				if (!list2.Contains(item))
				{
					list2.Add(item);
				}
			}
			return list2;
		}

		public List<ITraitEntryInfo> GetCurrentTraits()
		{
			List<ITraitEntryInfo> list = new List<ITraitEntryInfo>();
			// Only visible traits of the current sim are returned.
			ICollection currentTraitManager = CurrentTraitManager.List;
			foreach (Trait current in currentTraitManager)
			{
				if (current.IsVisible)
				{
					list.Add(current);
				}
			}
			return list;
		}

		public void AddTrait(ulong traitGuid)
		{
			// The GUID is cast straight to TraitNames and passed to the request method.
			this.RequestAddTrait((TraitNames)traitGuid);
		}

		public void RemoveTrait(ulong traitGuid)
		{
			this.RequestRemoveTrait((TraitNames)traitGuid);
		}

		public void RandomizeTraits()
		{
			this.RequestRandomizeTraits();
		}

		public int MaxTraits
		{
			get
			{
				// Looks up the limit for the current age.
				return this.GetMaxTraitsFor(this.Age);
			}
		}

		public int GetMaxTraitsFor(CASAgeGenderFlags age)
		{
			// Every non-human species gets a fixed limit of three, at any age.
			if (this.Species != CASAgeGenderFlags.Human)
			{
				return 3;
			}
			return SimDescription.GetMaxTraitsFor(age);
		}

		public void PlayTraitAnimation(ulong traitGuid)
		{
			CASSim previewSim = this.PreviewSim;
			// With no preview sim, nothing is played.
			if (previewSim != null)
			{
				previewSim.SetTrait((TraitNames)traitGuid, this.Gender, this.Age, this.Species);
			}
		}

		public List<PersonaInfo> GetAvailablePersonas(CASAgeGenderFlags age)
		{
			// The persona list is built first, then each persona is checked against this age's
			// trait limit.
			this.CreatePersonasList();
			List<PersonaInfo> list = new List<PersonaInfo>();
			int num = this.GetMaxTraitsFor(age);
			foreach (PersonaInfo current in CASLogic.sPersonasList)
			{
				if (current.mTraits.Count <= num)
				{
					list.Add(current);
				}
				else
				{
					List<ITraitEntryInfo> traits = new List<ITraitEntryInfo>(current.mTraits);
					// An oversized persona is copied with only its first traits kept. With a limit
					// of 3, five traits become the first three. The shared entry in sPersonasList
					// stays unchanged.
					traits.RemoveRange(num, traits.Count - num);
					PersonaInfo item = new PersonaInfo(current.mName, current.mDescription, traits, current.mIconKey);
					list.Add(item);
				}
			}
			return list;
		}

		public List<IInitialMajorWish> GetLifetimeWishes()
		{
			// The current sim data is cast to SimDescription before being matched; only the top
			// matches are returned.
			return DreamsAndPromisesManager.GetTopMajorDreamMatches(this.mCurrentSimData as SimDescription);
		}

		public List<IInitialMajorWish> GetAllLifetimeWishes()
		{
			// Same cast as above, but every matching lifetime wish is returned.
			return DreamsAndPromisesManager.GetAllMajorDreamMatches(this.mCurrentSimData as SimDescription);
		}

		public IInitialMajorWish GetLifetimeWish(uint nodeId)
		{
			return DreamsAndPromisesManager.GetMajorDream(nodeId);
		}

		public uint LifetimeWish
		{
			get
			{
				// Reads and writes go straight through to the current sim data, with no checks.
				return this.mCurrentSimData.LifetimeWish;
			}
			set
			{
				this.mCurrentSimData.LifetimeWish = value;
			}
		}

		public IRecipe GetRecipe(FavoriteFoodType food)
		{
			Recipe result = null;
			// The recipe is found by the enum value's name; an unknown name returns null.
			if (Recipe.NameToRecipeHash.TryGetValue(food.ToString(), out result))
			{
				return result;
			}
			return null;
		}

		public bool IsVegetarian()
		{
			// Checks the current trait manager for the Vegetarian trait.
			return CurrentTraitManager.HasElement(TraitNames.Vegetarian);
		}

		public bool IsUnicorn()
		{
			// Checks the current trait manager for the hidden unicorn trait.
			return CurrentTraitManager.HasElement(TraitNames.UnicornHiddenTrait);
		}
	}
}
