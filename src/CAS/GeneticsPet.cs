/*
 * Builds pet SimDescriptions. It can make random pets, pets from a premade outfit, and offspring
 * that inherit looks, traits and skills from parents and grandparents. Random and descendant
 * creation both end in the private MakePet. MakePet fills in missing parts, caches an Everyday or
 * Naked outfit, adds the species' extra outfit categories and then disposes the SimBuilder it was
 * given. MakePetDescendant gathers the parents and a deduplicated grandparent list, then runs the
 * inherit steps in a fixed order on one builder. MakeSameEggDescendant copies one sibling instead,
 * with small random mutations. The Tunable static fields hold the chances, and most steps draw
 * from one shared Random, so the results depend on call order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.CAS.CAP;
using Sims3.UI.Hud;
using Trait = Sims3.Gameplay.ActorSystems.Trait;

namespace Sims3.Gameplay.CAS
{
    public static class GeneticsPet
    {
        #region Localization

        /// <summary>
        /// Prefix for every localized key built below. For example, "PuppyNumber" becomes
        /// "Gameplay/CAS/GeneticsPet:PuppyNumber".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/CAS/GeneticsPet";

        /// <summary>
        /// Looks up a string whose wording depends on one gender flag. Used for the numbered kitten
        /// and puppy names given to newborns.
        /// </summary>
        private static string LocalizeGeneticsPetString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Looks up a gender-aware string whose form is chosen from the Sims passed as parameters.
        /// The foal naming dialog passes the parent and the baby.
        /// </summary>
        private static string LocalizeGeneticsPetGenderString(string name, params object[] parameters)
        {
            return Localization.LocalizeGenderString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Same as the single-flag overload, but the wording is chosen from an array of gender
        /// flags.
        /// </summary>
        private static string LocalizeGeneticsPetString(bool[] isFemaleArray, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemaleArray, sLocalizationKey + ":" + name, parameters);
        }

        #endregion

        #region Constants

        /// <summary>
        /// Names of complate sections and variables inside parsed preset strings. Lookups use the
        /// dictionary indexer or FindVariable, so these must match the preset data exactly.
        /// </summary>
        private const string kPeltRegionComplateName = "PeltRegion";
        private const string kMarkingLayerComplateName = "PeltMarking";
        private const string kOpacityVariableName = "Opacity";
        private const string kRotationVariableName = "Rotation";
        private const string kScaleXVariableName = "ScaleX";
        private const string kScaleYVariableName = "ScaleY";
        private const string kTranslationVariableName = "Translation";
        private const string kColor1VariableName = "Color1";
        private const string kColor2VariableName = "Color2";
        private const string kColor3VariableName = "Color3";
        private const string kColor4VariableName = "Color4";
        /// <summary>
        /// The four "Enabled" flags are compared by CopyComplateColors before any colors are
        /// copied.
        /// </summary>
        private const string kColor1EnabledVariableName = "Color1 Enabled";
        private const string kColor2EnabledVariableName = "Color2 Enabled";
        private const string kColor3EnabledVariableName = "Color3 Enabled";
        private const string kColor4EnabledVariableName = "Color4 Enabled";
        /// <summary>
        /// Base part names. GetSpeciesAndAgeSpecificPartHash adds species and age letters to them
        /// before hashing into an instance id.
        /// </summary>
        private const string kEyeColorSamePartName = "BodyEyeColor4same";
        private const string kEyeColorMixedPartName = "BodyEyeColor2asym";
        private const string kEyeTintPresetName = "CasOverlayMultiTintable";
        private const string kEyeColor1VariableName = "Tint Color A";
        private const string kEyeColor2VariableName = "Tint Color B";
        private const string kEyeColor3VariableName = "Tint Color C";
        private const string kEyeColor4VariableName = "Tint Color D";
        private const string kEarsUpPartName = "EarsUp";
        private const string kEarsDownPartName = "EarsDown";

        #endregion

        #region Debug

        /// <summary>
        /// Debug interaction listed on each instantiated child of the actor. It dumps the child's
        /// worn outfit and shows its CAS part names in a dialog that pauses the simulator.
        /// </summary>
        public sealed class DEBUG_ShowChildCASParts : ImmediateInteraction<Sim, Sim>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_ShowChildCASParts>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "Show CAS Parts for " + target.FullName;
                }
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Pet Genetics ..." };
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// Builds one interaction per child Sim object. It walks the actor's genealogy, not
                /// the target's. Children that have no SimDescription or no CreatedSim are skipped,
                /// so only children present in the world appear.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    List<Sim> children = new List<Sim>();
                    if (actor.Genealogy != null)
                    {
                        foreach (Genealogy child in actor.Genealogy.Children)
                        {
                            SimDescription sd = child.SimDescription;
                            if (sd != null)
                            {
                                Sim s = sd.CreatedSim;
                                if (s != null)
                                    children.Add(s);
                            }
                        }
                    }
                    foreach (Sim child in children)
                    {
                        // Each pair gets a fresh Definition, and its target is the child rather
                        // than the clicked Sim.
                        results.Add(new InteractionObjectPair(new Definition(), child));
                    }
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();
            protected override bool Run()
            {
                // Reads the outfit currently applied to the target's proxy object, not the outfits
                // stored on its description.
                SimOutfit outfit = new SimOutfit(CASUtils.GetOutfitInGameObject(Target.Proxy.ObjectId));
                string partNames = "";
                foreach (CASPart part in outfit.Parts)
                {
                    string name = CASUtils.PartDataGetName(part.Key);
                    // Part names are joined with spaces. If there are no parts, the dialog shows
                    // an empty string.
                    partNames += name + " ";
                }

                outfit.Dump();
                SimpleMessageDialog.Show("Show CAS Parts", partNames, ModalDialog.PauseMode.PauseSimulator);
                return true;
            }
        }

        /// <summary>
        /// Debug interaction that lists the curl-shape blends on the target's worn outfit. Each one
        /// is shown as "{name: amount(region flags)} ".
        /// </summary>
        public sealed class DEBUG_ShowFurBlends : ImmediateInteraction<Sim, Sim>
        {
            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_ShowFurBlends>
            {
                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return "Show Fur Blends";
                }
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Outfits..." };
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();
            protected override bool Run()
            {
                SimOutfit outfit = new SimOutfit(CASUtils.GetOutfitInGameObject(Target.Proxy.ObjectId));
                StringBuilder sb = new StringBuilder();
                foreach (SimOutfit.BlendInfo outfitBlendBlendInfo in outfit.Blends)
                {
                    SimOutfit.BlendInfo blend = outfitBlendBlendInfo;
                    // Only CurlShape blends are listed. Facial and body blends on the same outfit
                    // are ignored.
                    if (blend.key.TypeId == (uint)ResourceTypes.CurlShape)
                    {
                        FacialBlend fblend = new FacialBlend(blend.key);
                        string sectionName = string.Format("{0}: {1}({2})", fblend.Name, blend.amount, fblend.GetRegionFlags().ToString());
                        sb.Append("{");
                        sb.Append(sectionName);
                        sb.Append("} ");
                    }
                }
                SimpleMessageDialog.Show("Show Fur Blends", sb.ToString(), ModalDialog.PauseMode.PauseSimulator);
                return true;
            }
        }

        #endregion

        #region Sim creation functions

        /// <summary>
        /// Passing -1 as the pure-breed chance makes the other overload use the RandomizePet call
        /// that takes no chance.
        /// </summary>
        public static SimDescription MakeRandomPet(CASAgeGenderFlags age, CASAgeGenderFlags gender, CASAgeGenderFlags species)
        {
            return MakeRandomPet(age, gender, species, -1);
        }

        /// <summary>
        /// Deer and Raccoon skip randomization. They come from a fixed outfit through
        /// MakePet(string), so pureBreedChance has no effect and no breed name is set for them.
        /// </summary>
        public static SimDescription MakeRandomPet(CASAgeGenderFlags age, CASAgeGenderFlags gender, CASAgeGenderFlags species, float pureBreedChance)
        {
            // Generate a random dog, cat, or horse.

            switch (species)
            {
                case CASAgeGenderFlags.Deer:
                    {
                        return MakePet(age, gender, species, "abDeerMale");
                    }
                case CASAgeGenderFlags.Raccoon:
                    {
                        return MakePet(age, gender, species, "arRaccoonMale");
                    }
            }

            // Same builder setup as the other creation paths: compression on and 1024 texture
            // size.
            SimBuilder builder = new SimBuilder();
            builder.UseCompression = true;
            builder.Age = age;
            builder.Gender = gender;
            builder.Species = species;
            builder.TextureSize = 1024;

            SimDescriptionCore simDescCore = new SimDescriptionCore();
            string breed = null;
            // Any value of zero or more is passed through as the pure-breed chance. Only negative
            // values pick the plain RandomizePet overload.
            if (pureBreedChance >= 0)
            {
                breed = CASLogic.RandomizePet(builder, simDescCore, RandomGen.NewRandom(), pureBreedChance);
            }
            else
                breed = CASLogic.RandomizePet(builder, simDescCore, RandomGen.NewRandom());

            // Gender and Age are assigned again after RandomizePet, so the builder ends up with
            // the requested values whatever randomization set.
            builder.Gender = gender;

            builder.Age = age;

            SpeciesSpecificData speciesData = null;
            // The horse hair colors and genetic keys are captured from the randomized builder
            // here. The private MakePet then copies them onto the HorseManager through
            // SetSimDescriptionFromSpeciesSpecificData.
            if (species == CASAgeGenderFlags.Horse)
            {
                // Extract some actual colors from the random generation to be stored in the Sim Description.
                speciesData = new SpeciesSpecificData();
                speciesData.HorseHoofHairColors = OutfitUtils.ExtractHairColor(builder, BodyTypes.HairAccessoryBottom, ref speciesData.HorseGeneticHoofKey);
                speciesData.HorseManeHairColors = OutfitUtils.ExtractHairColor(builder, BodyTypes.HairAccessoryCollar, ref speciesData.HorseGeneticManeKey);
                speciesData.HorseTailHairColors = OutfitUtils.ExtractHairColor(builder, BodyTypes.HairAccessoryBack, ref speciesData.HorseGeneticTailKey);

                // The beard colors come from the DrapeFront accessory. If that gives null, the
                // mane (Collar) colors are used instead.
                speciesData.UnicornBeardHairColors = OutfitUtils.ExtractHairColor(builder, BodyTypes.HairAccessoryDrapeFront);
                if (speciesData.UnicornBeardHairColors == null)
                    speciesData.UnicornBeardHairColors = OutfitUtils.ExtractHairColor(builder, BodyTypes.HairAccessoryCollar);
            }

            // The randomized builder is handed over, so MakePet skips its own builder setup and
            // disposes this one before returning.
            SimDescription petDesc = MakePet(builder, age, gender, species, speciesData, GameUtils.GetCurrentWorld());

            // MakePet returns null for age None or a failed outfit cache. In that case no names or
            // breed are assigned.
            if (petDesc != null)
            {
                petDesc.FirstName = SimUtils.GetRandomPetName(gender == CASAgeGenderFlags.Female, species, true);
                petDesc.LastName = SimUtils.GetRandomPetName(gender == CASAgeGenderFlags.Female, species, false);
                petDesc.PetManager.BreedName = breed;
            }

            return petDesc;
        }

        /// <summary>
        /// Uses the EP5 product version to build the outfit resource key from the name.
        /// </summary>
        public static SimDescription MakePet(CASAgeGenderFlags age, CASAgeGenderFlags gender, CASAgeGenderFlags species, string outfitName)
        {
            return MakePet(age, gender, species, outfitName, ProductVersion.EP5);
        }

        public static SimDescription MakePet(CASAgeGenderFlags age, CASAgeGenderFlags gender, CASAgeGenderFlags species, string outfitName, ProductVersion version)
        {
            ResourceKey key = ResourceKey.CreateOutfitKeyFromProductVersion(outfitName, version);
            return MakePet(age, gender, species, key);
        }

        /// <summary>
        /// Builds a pet from a premade outfit. It returns null when age is None, the species is
        /// Human, or the outfit key does not load as a valid outfit.
        /// </summary>
        public static SimDescription MakePet(CASAgeGenderFlags age, CASAgeGenderFlags gender, CASAgeGenderFlags species, ResourceKey outfitKey)
        {
            if (age == CASAgeGenderFlags.None)
                return null;

            if (species == CASAgeGenderFlags.Human)
                return null;

            // Generate the random names first.  If they're unused, then so be it.
            string firstName = SimUtils.GetRandomPetName(gender == CASAgeGenderFlags.Female, species, true);
            string lastName = SimUtils.GetRandomPetName(gender == CASAgeGenderFlags.Female, species, false);

            // Load the outfit, and fill the parts listing
            SimOutfit outfit = new SimOutfit(outfitKey);

            if (!outfit.IsValid)
                return null;

            SimBuilder builder = new SimBuilder();
            builder.UseCompression = true;
            builder.Age = age;
            builder.Gender = gender;
            builder.Species = species;
            builder.TextureSize = 1024;

            // Copies the loaded outfit's parts and settings into the builder.
            // MakeCategoryAppropriate then adjusts them for the chosen category.
            OutfitUtils.SetOutfit(builder, outfit, null);

            OutfitCategories category = OutfitCategories.Everyday;
            // Child horses get Naked as their main category instead of Everyday. The private
            // MakePet applies the same rule.
            if ((species == CASAgeGenderFlags.Horse) && (age == CASAgeGenderFlags.Child))
                category = OutfitCategories.Naked;

            OutfitUtils.MakeCategoryAppropriate(builder, category, null);

            // The cache name is first name followed directly by last name.
            ResourceKey genOutfit = builder.CacheOutfit(firstName + lastName);

            SimOutfit fullOutfit = new SimOutfit(genOutfit);

            SimDescription desc = new SimDescription(fullOutfit);
            desc.AddOutfit(fullOutfit, category, true);

            if (species == CASAgeGenderFlags.Horse)
            {
                HorseManager manager = desc.HorseManager;
                if (manager != null)
                {
                    // The ref arguments also store each part's genetic key on the manager, next to
                    // the extracted colors.
                    manager.ActiveHoofHairColors = OutfitUtils.ExtractHairColor(builder, BodyTypes.HairAccessoryBottom, ref manager.GeneticHoofKey);
                    manager.ActiveManeHairColors = OutfitUtils.ExtractHairColor(builder, BodyTypes.HairAccessoryCollar, ref manager.GeneticManeKey);
                    manager.ActiveTailHairColors = OutfitUtils.ExtractHairColor(builder, BodyTypes.HairAccessoryBack, ref manager.GeneticTailKey);

                    // Same beard fallback as MakeRandomPet: use the DrapeFront colors, or the mane
                    // (Collar) colors if those are null.
                    Color[] beardColors = OutfitUtils.ExtractHairColor(builder, BodyTypes.HairAccessoryDrapeFront);
                    if (beardColors == null)
                        beardColors = OutfitUtils.ExtractHairColor(builder, BodyTypes.HairAccessoryCollar);
                    manager.ActiveUnicornBeardHairColors = beardColors;
                }
            }

            // Must run before Dispose, because it keeps reshaping and caching from the same
            // builder.
            AddAdditionalOutfitCategories(builder, category, desc);

            builder.Dispose();

            desc.FirstName = firstName;
            desc.LastName = lastName;
            // Gender, species and age are written from the arguments after the outfits are added.
            desc.Gender = gender;
            desc.Species = species;
            desc.Age = age;

            return desc;
        }

        /// <summary>
        /// Adds one cached outfit for each extra category of the pet's species, skipping the
        /// category already added. Species other than horse, cat and dog get nothing. The same
        /// builder is reshaped for each category in turn, so each outfit starts from the state the
        /// previous one left.
        /// </summary>
        private static void AddAdditionalOutfitCategories(SimBuilder outfitBuilder, OutfitCategories initialCategory, SimDescription simDesc)
        {
            OutfitCategories[] additionalOutfitCategories = null;

            switch (simDesc.Species)
            {
                case CASAgeGenderFlags.Horse:
                {
                    additionalOutfitCategories = SimBuilderTask.kCategoriesToRebuildDuringHorseAgeUp;
                    break;
                }
                case CASAgeGenderFlags.Cat:
                case CASAgeGenderFlags.Dog:
                case CASAgeGenderFlags.LittleDog:
                {
                    additionalOutfitCategories = SimBuilderTask.kCategoriesToRebuildDuringCatDogAgeUp;
                    break;
                }
                default:
                    break;
            }

            if (additionalOutfitCategories == null)
                return;

            foreach (OutfitCategories category in additionalOutfitCategories)
            {
                if (category == initialCategory)
                    continue;

                OutfitUtils.MakeCategoryAppropriate(outfitBuilder, category, simDesc);
                // The cache name combines age, elapsed ticks and category, for example
                // "GeneticsPet.MakePet_<age>_<ticks>_<category>". This keeps each cached outfit's
                // name distinct within one call.
                ResourceKey outfitKey = outfitBuilder.CacheOutfit(string.Format("GeneticsPet.MakePet_{0}_{1}_{2}", outfitBuilder.Age, Simulator.TicksElapsed(), category));

                SimOutfit outfit = new SimOutfit(outfitKey);
                simDesc.AddOutfit(outfit, category);
                // Yields between categories, because each one rebuilds and caches an outfit.
                SleepIfPossible();
            }
        }

        /// <summary>
        /// Sleeps only when the current context is allowed to yield. Otherwise callers run straight
        /// through.
        /// </summary>
        private static void SleepIfPossible()
        {
            if (Simulator.CheckYieldingContext(false))
                Simulator.Sleep(0);
        }

        /// <summary>
        /// Core path from a configured builder to a SimDescription. It fills in the pelt parts
        /// first, then the remaining parts, fits them to the category, caches the outfit, builds
        /// the description, adds the extra categories and applies the horse data. A null builder is
        /// replaced by a fresh one made from the arguments.
        /// </summary>
        private static SimDescription MakePet(SimBuilder builder, CASAgeGenderFlags age, CASAgeGenderFlags gender, CASAgeGenderFlags species, SpeciesSpecificData speciesData, WorldName homeWorld)
        {
            if (age == CASAgeGenderFlags.None)
                return null;

            if (builder == null)
            {
                builder = new SimBuilder();
                builder.Age = age;
                builder.Gender = gender;
                builder.Species = species;
                builder.TextureSize = 1024;
                builder.UseCompression = true;
            }

            SimDescriptionCore simDescCore = new SimDescriptionCore();
            simDescCore.HomeWorld = homeWorld;

            OutfitCategories category = OutfitCategories.Everyday;
            // The category is chosen from the builder's species and age, not from the arguments,
            // so a passed-in builder decides it.
            if ((builder.Species == CASAgeGenderFlags.Horse) && (builder.Age == CASAgeGenderFlags.Child))
                category = OutfitCategories.Naked;

            // Pelt first.
            OutfitUtils.AddMissingPartsPet(builder, OutfitCategories.Fur | category, true, simDescCore, speciesData);
            SleepIfPossible();

            // Then the rest.
            OutfitUtils.AddMissingPartsPet(builder, category, true, simDescCore, speciesData);
            SleepIfPossible();

            OutfitUtils.MakeCategoryAppropriate(builder, category, simDescCore);
            SleepIfPossible();


            ResourceKey outfitKey = builder.CacheOutfit(string.Format("GeneticsPet.MakePet_{0}_{1}_{2}", builder.Age, Simulator.TicksElapsed(), category));

            // An instance id of zero is treated as a failed cache. The builder is released and no
            // description is made.
            if (outfitKey.InstanceId == 0)
            {
                builder.Dispose();
                return null;
            }

            SimOutfit outfit = new SimOutfit(outfitKey);

            SimDescription simDescription = new SimDescription(outfit);
            // The home world goes through the SimDescriptionCore and is then copied onto the new
            // description.
            simDescription.HomeWorld = simDescCore.HomeWorld;
            simDescription.AddOutfit(outfit, category, true);

            // Add the additional outfit categories onto the Sim Description.
            AddAdditionalOutfitCategories(builder, category, simDescription);

            // Does nothing when speciesData is null or the pet is not a horse.
            SetSimDescriptionFromSpeciesSpecificData(simDescription, speciesData);

            // The builder is disposed here even when the caller supplied it. Callers must not use
            // their builder after this call.
            builder.Dispose();
            builder = null;

            return simDescription;
        }

        /// <summary>
        /// Gives an existing pet random traits, using its genealogy parents as mom and dad.
        /// </summary>
        public static void AssignRandomTraits(SimDescription petDescription)
        {
            // Get the dad.
            SimDescription dad = null;
            SimDescription mom = null;

            Random petRandom = RandomGen.NewRandom();

            if (petDescription.Genealogy != null)
            {
                List<Genealogy> parents = petDescription.Genealogy.Parents;
                if ((parents != null) && (parents.Count > 0))
                {
                    // The role is decided by the first parent's sex, and the second parent takes
                    // the other role without being checked. For example, parents [female A, male
                    // B] give mom A and dad B. A single male parent gives dad only and mom null.
                    if (parents[0].IMiniSimDescription.IsFemale)
                    {
                        mom = parents[0].SimDescription;
                        if (parents.Count > 1)
                            dad = parents[1].SimDescription;
                    }
                    else
                    {
                        dad = parents[0].SimDescription;
                        if (parents.Count > 1)
                            mom = parents[1].SimDescription;
                    }
                }
            }

            // AssignTraits handles null parents by falling back to its random trait pool.
            AssignTraits(petDescription, dad, mom, petRandom);
        }

        #endregion

        #region Inheritance functions

        #region helper functions
        /// <summary>
        /// If the preset is null or empty, the part's default preset is used instead. The ref
        /// parameter writes that default back into the caller's field, such as a CASPartPreset or
        /// PeltLayer preset string, so later reads see it.
        /// </summary>
        private static string GetPresetStringSafe(ResourceKey key, ref string presetString)
        {
            if (string.IsNullOrEmpty(presetString))
                presetString = CASUtils.PartDataGetDefaultPreset(key);
            return presetString;
        }

        /// <summary>
        /// Copies every blend of the given resource type from the source's first Everyday outfit.
        /// Returns null when that outfit is missing, and an empty dictionary when it has no blends
        /// of that type.
        /// </summary>
        private static Dictionary<ResourceKey, float> CloneBlendShape(SimBuilder target, SimDescription cloneFrom, ResourceTypes resourceType)
        {
            SimOutfit outfit = cloneFrom.GetOutfit(OutfitCategories.Everyday, 0);
            if (outfit == null)
                return null;

            Dictionary<ResourceKey, float> blendShape = new Dictionary<ResourceKey, float>();
            foreach (SimOutfit.BlendInfo outfitBlendBlendInfo in outfit.Blends)
            {
                SimOutfit.BlendInfo b = outfitBlendBlendInfo;
                if (b.key.TypeId == (uint)resourceType)
                    blendShape.Add(b.key, b.amount);
            }

            return blendShape;
        }

        /// <summary>
        /// Blends two ancestors' shapes using one random weight t for all shapes. Shared keys
        /// become t*A + (1-t)*B. With t=0.25, A=0.8 and B=0.4 that gives 0.2 + 0.3 = 0.5. Keys
        /// present in only one ancestor keep that ancestor's amount unchanged.
        /// </summary>
        private static Dictionary<ResourceKey, float> RandomBetweenTwoBlendShapes(SimBuilder target, SimDescription parentA, SimDescription parentB,
            ResourceTypes resourceType, Random rnd)
        {
            SimOutfit outfitA = parentA.GetOutfit(OutfitCategories.Everyday, 0);
            SimOutfit outfitB = parentB.GetOutfit(OutfitCategories.Everyday, 0);

            // If either ancestor lacks an Everyday outfit, the result is null and the caller
            // leaves the builder's blends untouched.
            if (outfitA == null)
                return null;

            if (outfitB == null)
                return null;

            SimOutfit.BlendInfo[] blendsA = outfitA.Blends;
            SimOutfit.BlendInfo[] blendsB = outfitB.Blends;

            // The percentage of how for away from B and close to A this blend is.
            // .5 is exactly halfway between A and B.
            double animationTransitionStepSize = rnd.NextDouble();

            Dictionary<ResourceKey, float> resultingBlends = new Dictionary<ResourceKey, float>();
            foreach (SimOutfit.BlendInfo blend in blendsA)
            {
                if (blend.key.TypeId == (uint)resourceType)
                    resultingBlends.Add(blend.key, blend.amount);
            }

            foreach (SimOutfit.BlendInfo blend in blendsB)
            {
                if (blend.key.TypeId != (uint)resourceType)
                    continue;

                float srcAmount = blend.amount;
                float dstAmount;
                // The blendshape also exists in the src SimDescription, so interpolate between them.
                if (resultingBlends.TryGetValue(blend.key, out dstAmount))
                {
                    // At t=1 the result is exactly A's amount, and at t=0 exactly B's.
                    float newAmount = (float)(dstAmount * animationTransitionStepSize + blend.amount * (1.0f - animationTransitionStepSize));
                    resultingBlends[blend.key] = newAmount;
                }
                // The blendshape doesn't exist in the src SimDescription, add it and use dst blendshape values.
                else
                {
                    resultingBlends.Add(blend.key, blend.amount);
                }
            }

            return resultingBlends;
        }

        private static Dictionary<ResourceKey, float> CalculateBlendShapeInheritanceOutcome(SimBuilder target, IEnumerable<SimDescription> parents, IEnumerable<SimDescription> grandparents,
            ResourceTypes resourceType, Random rnd)
        {
            // The order must match the BlendshapeOutcomes enum, because the chosen index is cast
            // straight to it. With the default weights of 10 each, every outcome has a 25% chance
            // while all are enabled.
            float[] outcomeChances = new float[]
                {
                    kBodyShapeRandomDistanceBetweenParentsChance,
                    kBodyShapeExactlyOneOfParentsChance,
                    kBodyShapeRandomDistanceBetweenGrandparentsChance,
                    kBodyShapeExactlyOneOfGrandparentsChance
                };

            List<SimDescription> parentsList = new List<SimDescription>(parents);
            List<SimDescription> grandparentsList = new List<SimDescription>(grandparents);

            // Outcomes that need more ancestors than exist get weight zero. With two parents and
            // one grandparent the weights become [10,10,0,10], so each remaining outcome has a
            // one-in-three chance.
            if (parentsList.Count < 2)
                outcomeChances[(int)BlendshapeOutcomes.RandomDistanceBetweenParents] = 0;

            if (grandparentsList.Count <= 0)
            {
                outcomeChances[(int)BlendshapeOutcomes.DistanceBetweenGrandparents] = 0;
                outcomeChances[(int)BlendshapeOutcomes.ExactlyOneOfGrandparents] = 0;
            }
            else if (grandparentsList.Count < 2)
                outcomeChances[(int)BlendshapeOutcomes.DistanceBetweenGrandparents] = 0;

            // Picks an index with probability proportional to its weight, drawing from rnd.
            int outcomeIndex = RandomUtil.GetWeightedIndex(outcomeChances, rnd);
            BlendshapeOutcomes outcome = (BlendshapeOutcomes)outcomeIndex;

            switch (outcome)
            {
                case BlendshapeOutcomes.ExactlyOneOfParents:
                    SimDescription parent = RandomUtil.GetRandomObjectFromList<SimDescription>(parentsList);
                    return CloneBlendShape(target, parent, resourceType);
                case BlendshapeOutcomes.ExactlyOneOfGrandparents:
                    SimDescription grandparent = RandomUtil.GetRandomObjectFromList<SimDescription>(grandparentsList);
                    return CloneBlendShape(target, grandparent, resourceType);
                case BlendshapeOutcomes.RandomDistanceBetweenParents:
                    // Uses the first two parents in list order. MakePetDescendant puts the mom
                    // first, so she is A in the interpolation.
                    return RandomBetweenTwoBlendShapes(target, parentsList[0], parentsList[1], resourceType, rnd);
                case BlendshapeOutcomes.DistanceBetweenGrandparents:
                    SimDescription grandparentA = RandomUtil.GetRandomObjectFromList<SimDescription>(grandparentsList);
                    // The first grandparent is removed before the second pick, so two different
                    // entries are blended. The grandparent lists reaching here are deduplicated by
                    // their callers.
                    grandparentsList.Remove(grandparentA);
                    SimDescription grandparentB = RandomUtil.GetRandomObjectFromList<SimDescription>(grandparentsList);
                    return RandomBetweenTwoBlendShapes(target, grandparentA, grandparentB, resourceType, rnd);
            }

            // Only reached if the index falls outside the four enum values. A null result makes
            // the callers skip blending.
            return null;
        }
        #endregion
        #region Inherit Functions
        /// <summary>
        /// Sets the chosen FacialBlend shapes on the builder. If no outcome gives blends, the
        /// builder keeps the shapes it already has.
        /// </summary>
        private static void InheritBodyShape(SimBuilder target,
            IEnumerable<SimDescription> parentSims, IEnumerable<SimDescription> grandparents,
            Random rnd)
        {
            Dictionary<ResourceKey, float> blends = CalculateBlendShapeInheritanceOutcome(target, parentSims, grandparents, ResourceTypes.FacialBlend, rnd);

            if (blends != null)
            {
                foreach (KeyValuePair<ResourceKey, float> pair in blends)
                {
                    target.SetFacialBlend(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Fur shape is inherited only from ancestors of the pet's own species, and grandparents
        /// are deduplicated. The chosen curl shapes are then scaled so their sum never exceeds
        /// CAPCCMAdvanced.kMaxHairLength.
        /// </summary>
        private static void InheritCatDogFurShape(SimBuilder target, List<SimDescription> parentSims, List<SimDescription> grandparents,
            Random rnd)
        {
            List<SimDescription> adjustedGrandParents = new List<SimDescription>();
            List<SimDescription> adjustedParents = new List<SimDescription>();

            CASAgeGenderFlags species = target.Species;
            foreach (SimDescription parent in parentSims)
            {
                if (parent.Species == species)
                    adjustedParents.Add(parent);
            }

            foreach (SimDescription grandparent in grandparents)
            {
                if (grandparent.Species == species
                    && !adjustedGrandParents.Contains(grandparent))
                {
                    adjustedGrandParents.Add(grandparent);
                }
            }

            Dictionary<ResourceKey, float> blendShape = CalculateBlendShapeInheritanceOutcome(target, adjustedParents, adjustedGrandParents, ResourceTypes.CurlShape, rnd);
            if (blendShape == null)
                return;

            float normalizationFactor = 1.0f;
            float blendShapeSum = 0f;
            foreach (float value in blendShape.Values)
            {
                blendShapeSum += value;
            }
            // For example, if the limit were 1.2 and the blends were 0.6 and 0.9 (sum 1.5), the
            // factor would be 0.8, giving 0.48 and 0.72. A sum at or under the limit leaves the
            // factor at 1.
            if (blendShapeSum > CAPCCMAdvanced.kMaxHairLength)
                normalizationFactor = CAPCCMAdvanced.kMaxHairLength / blendShapeSum;

            foreach (KeyValuePair<ResourceKey, float> pair in blendShape)
            {
                target.SetFacialBlend(pair.Key, normalizationFactor * pair.Value);
            }
        }

        /// <summary>
        /// varianceValues is laid out as [min add, max add, min total, max total]. The bounds are
        /// widened to include the original value, so a value already outside the tuned range is
        /// never forced further in. With {-.1,.1,.1,1}: an original of 0.5 and a draw of 0.75 give
        /// 0.5 + 0.05 = 0.55. An original of 0.05 can end no lower than 0.05.
        /// </summary>
        private static float GetFurCurlinessValueWithRandomVariance(float originalValue, float[] varianceValues, Random rnd)
        {
            // "Calculate the value we'll multiply the random scale with to get the random factor".
            float variance = varianceValues[1] - varianceValues[0];
            // "Calculate the random factor to multiply the random scale with. EG: if scale = [-.5, 0] and randomFactor is .5,
            // we'll have an actual random value of -.25.".
            float randomFactor = (float)rnd.NextDouble() * variance + varianceValues[0];

            // "Apply the random variance to the original value.".
            float randomValue = originalValue + randomFactor;
            // "Clamp the result value to the original value or the maximum supported value for the curliness">
            randomValue = MathUtils.Clamp(randomValue, System.Math.Min(originalValue, varianceValues[2]), System.Math.Max(originalValue, varianceValues[3]));

            return randomValue;
        }

        /// <summary>
        /// Number of curls comes from the first source and curl radius from the second, each with
        /// its own random variance. When both are the same description, the outfit already fetched
        /// is reused.
        /// </summary>
        private static void CloneCatDogFurCurliness(SimBuilder target, SimDescription cloneFromNumCurls, SimDescription cloneFromCurlRadius,
            Random rnd)
        {
            SimOutfit outfit = cloneFromNumCurls.GetOutfit(OutfitCategories.Everyday, 0);
            if (outfit == null)
            {
                // Without an Everyday outfit on the first source, neither value is set and the
                // builder keeps its own curliness.
                return;
            }
            target.NumCurls = GetFurCurlinessValueWithRandomVariance(outfit.NumCurls, kFurCurlinessNumCurlsRandomVariance, rnd);

            if (cloneFromNumCurls != cloneFromCurlRadius)
            {
                outfit = cloneFromCurlRadius.GetOutfit(OutfitCategories.Everyday, 0);
                if (outfit == null)
                {
                    // If only the second source lacks an outfit, NumCurls has already been changed
                    // but CurlPixelRadius stays as it was.
                    return;
                }
            }

            target.CurlPixelRadius = GetFurCurlinessValueWithRandomVariance(outfit.CurlPixelRadius, kFurCurlinessCurlRadiusRandomVariance, rnd);
        }

        private static void InheritCatDogFurCurliness(SimBuilder target, List<SimDescription> parents, List<SimDescription> grandparents, Random rnd)
        {
            // Two independent draws, so curl count and curl radius can come from different
            // ancestors. Unlike fur shape, these ancestors are not filtered by species.
            SimDescription numCursSimDesc = GetRandomParentOrGrandparentAncestor(parents, grandparents, rnd, kFurCurlinessInheritFromGrandparentsChance);
            SimDescription curlRadiusSimDesc = GetRandomParentOrGrandparentAncestor(parents, grandparents, rnd, kFurCurlinessInheritFromGrandparentsChance);
            CloneCatDogFurCurliness(target, numCursSimDesc, curlRadiusSimDesc, rnd);
        }
        #endregion
        #region Duplicate Functions
        /// <summary>
        /// Copies the source's BodyPattern part. Its preset is applied only if AddPart accepts the
        /// part and the preset string is not empty.
        /// </summary>
        private static void CloneBasePeltLayer(SimBuilder target, SimDescription cloneFrom)
        {
            CASPartPreset casPartPreset;

            if (TryGetCASPartPresetOfBodyType(cloneFrom, BodyTypes.BodyPattern, out casPartPreset)) 
            {
                if (target.AddPart(casPartPreset.mPart))
                {
                    if (!string.IsNullOrEmpty(casPartPreset.mPresetString))
                        OutfitUtils.ApplyPresetStringToPart(target, casPartPreset.mPart, casPartPreset.mPresetString);
                }
            }
        }
        #endregion
        #region Inherit/Duplicate Pelt Layers
        private static void InheritBasePeltLayer(SimBuilder target, IEnumerable<SimDescription> parentsEnumerable, IEnumerable<SimDescription> grandparentsEnumerable,
            Random rnd)
        {
            List<SimDescription> parents = new List<SimDescription>(parentsEnumerable);
            List<SimDescription> grandparents = new List<SimDescription>(grandparentsEnumerable);

            // One ancestor supplies the whole base pelt. A grandparent is chosen with the tuned
            // chance, otherwise a random parent.
            SimDescription baseLayerSource = GetRandomParentOrGrandparentAncestor(parents, grandparents, rnd, kBasePeltLayerInheritFromGrandparentsChance);
            CloneBasePeltLayer(target, baseLayerSource);
        }

        /// <summary>
        /// Copies every BodyPatternAccessory part from the egg lead. A marking layer (PeltRegion
        /// None) may, with a small chance, be swapped for a random marking type at the same layer
        /// index. The preset is looked up by the original part's key and applied whenever AddPart
        /// succeeds.
        /// </summary>
        private static void ClonePeltLayers(SimBuilder target, SimDescription cloneFrom, Random rnd)
        {
            SimOutfit outfit = cloneFrom.GetOutfit(OutfitCategories.Everyday, 0);
            if (outfit == null)
                return;

            CASPart[] parts = outfit.Parts;

            foreach (CASPart part in parts)
            {
                if (part.BodyType == BodyTypes.BodyPatternAccessory)
                {
                    CASPart casPartAfterMutation = part;

                    // Marking layer
                    if (part.PeltRegion == eCASPeltLayerRegionFlags.None)
                    {
                        if (rnd.NextDouble() <= kSameEggMutateEachMarkingLayerChance)
                        {
                            CASPart randomLayer = GetRandomMarkingLayer(cloneFrom.AgeGenderSpecies, rnd);
                            if (randomLayer.Key != ResourceKey.kInvalidResourceKey)
                            {
                                // The original layer index is kept so the swapped marking stacks
                                // in the same position as the one it replaces.
                                uint layer = OutfitUtils.LayerFromResourceKey(part.Key);
                                ResourceKey mutatedHash = OutfitUtils.ResourceKeyFromBaseKeyAndLayer(randomLayer.Key, layer);
                                casPartAfterMutation = new CASPart(mutatedHash);
                            }
                        }
                    }

                    if (target.AddPart(casPartAfterMutation))
                    {
                        string partPreset = outfit.GetPartPreset(part.Key);
                        if (!string.IsNullOrEmpty(partPreset))
                            OutfitUtils.ApplyPresetStringToPart(target, part, partPreset);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts one ancestor's pelt layers into the helper. The region table is local to this
        /// ancestor, so the decision for a region is made at that region's first layer and reused
        /// for all of the ancestor's later layers in it. Elder-age parts are skipped. Markings are
        /// kept with keepLayerChance and mutated.
        /// </summary>
        private static void InsertPeltLayers(SimDescription ancestor, PeltLayerSortHelper peltLayerSortHelper, float keepLayerChance, Random rnd)
        {
            SimOutfit outfit = ancestor.GetOutfit(OutfitCategories.Everyday, 0);

            if (outfit == null)
                return;
            PairedListDictionary<eCASPeltLayerRegionFlags, PeltRegionConflictResolution> peltRegionsEnteredSoFar = new PairedListDictionary<eCASPeltLayerRegionFlags, PeltRegionConflictResolution>();

            CASPart[] parts = outfit.Parts;
            ulong ancestorId = ancestor.SimDescriptionId;
            foreach (CASPart part in parts)
            {
                if (part.BodyType == BodyTypes.BodyPatternAccessory && part.Age != CASAgeGenderFlags.Elder)
                {
                    // Marking layer
                    eCASPeltLayerRegionFlags peltRegion = part.PeltRegion;
                    if (peltRegion == eCASPeltLayerRegionFlags.None)
                    {
                        if (rnd.NextDouble() <= keepLayerChance)
                        {
                            CASPartPreset mutatedMarkingLayer = new CASPartPreset(part, outfit.GetPartPreset(part.Key));
                            // Marking layers may change type as well as color, opacity and
                            // transform, but with no forced opacity change and no initial scale
                            // reset.
                            MutateLayerColorOpacityAndType(mutatedMarkingLayer, true, true, false, false, rnd);
                            peltLayerSortHelper.AddMarkingLayer(ancestorId, mutatedMarkingLayer);
                        }
                    }
                    // Non marking layer
                    else
                    {
                        PeltRegionConflictResolution conflictResolution;
                        if (!peltRegionsEnteredSoFar.TryGetValue(peltRegion, out conflictResolution))
                        {
                            conflictResolution = PeltRegionConflictResolution.ThrowAway;
                            if (rnd.NextDouble() <= keepLayerChance)
                            {
                                // A region already claimed by an earlier ancestor is a conflict.
                                // With the defaults, a parent's conflicting region is kept and
                                // replaces the earlier one with probability 0.8*0.7*0.5 = 0.28,
                                // merged with 0.8*0.3 = 0.24, and discarded otherwise.
                                if (peltLayerSortHelper.HasPeltRegionFromAnyAncestor(peltRegion))
                                {
                                    if (rnd.NextDouble() <= kPeltRegionConflictTossChance)
                                    {
                                        if (rnd.NextDouble() <= .5)
                                        {
                                            conflictResolution = PeltRegionConflictResolution.KeepCurrentSource;
                                            // Replacing drops every layer the earlier ancestor
                                            // placed in this region, from both of the helper's
                                            // indexes, before this ancestor's layers are added.
                                            peltLayerSortHelper.RemovePeltRegions(peltRegion);
                                        }
                                        else
                                            conflictResolution = PeltRegionConflictResolution.ThrowAway;
                                    }
                                    else
                                        conflictResolution = PeltRegionConflictResolution.MergeColorOpacity;
                                }
                                else
                                    conflictResolution = PeltRegionConflictResolution.KeepCurrentSource;
                            }
                            // The decision is stored even for ThrowAway, so later layers of this
                            // ancestor in the same region are discarded without new rolls.
                            peltRegionsEnteredSoFar.Add(peltRegion, conflictResolution);
                        }
                        switch (conflictResolution)
                        {
                            case PeltRegionConflictResolution.ThrowAway:
                                break;
                            case PeltRegionConflictResolution.KeepCurrentSource:
                                CASPartPreset mutatedPeltLayerKeep = new CASPartPreset(part, outfit.GetPartPreset(part.Key));
                                // Passing isMarking false limits the mutation to opacity and
                                // color. Rotation, scale, translation and type are left alone.
                                MutateLayerColorOpacityAndType(mutatedPeltLayerKeep, false, false, false, false, rnd);
                                peltLayerSortHelper.AddPeltRegion(peltRegion, ancestorId, mutatedPeltLayerKeep);
                                break;
                            case PeltRegionConflictResolution.MergeColorOpacity:
                                CASPartPreset mutatedPeltLayerMerge = new CASPartPreset(part, outfit.GetPartPreset(part.Key));
                                MutateLayerColorOpacityAndType(mutatedPeltLayerMerge, false, false, false, false, rnd);
                                // The merging layer is not added itself. Only its color and/or
                                // opacity may be copied onto one layer already held in this
                                // region.
                                peltLayerSortHelper.MergePeltRegions(peltRegion, mutatedPeltLayerMerge, rnd);
                                break;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Picks a random cached marking part for the species from the Everyday and Fur categories.
        /// It returns the base key with the layer stripped, so callers can attach their own layer
        /// index. With no cached parts it returns a default CASPart, which callers compare against
        /// kInvalidResourceKey.
        /// </summary>
        private static CASPart GetRandomMarkingLayer(CASAgeGenderFlags species, Random rnd)
        {
            OutfitCategories categories = OutfitCategories.Everyday | OutfitCategories.Fur;
            CASPart[] parts = OutfitUtils.GetCachedParts(species, BodyTypes.BodyPatternAccessory, (uint)categories, 50u);
            if (parts.Length > 0)
            {
                CASPart randomPart = parts[rnd.Next(parts.Length)];
                randomPart.Key = OutfitUtils.BaseKeyFromResourceKey(randomPart.Key);
                return randomPart;
            }
            return new CASPart();
        }

        /// <summary>
        /// Copies all four colors, but only when the four "Enabled" flags match between the two
        /// complates. Otherwise the target is left unchanged, so colors are never taken from a
        /// preset that enables a different set of channels.
        /// </summary>
        private static void CopyComplateColors(Complate copyTo, Complate copyFrom)
        {
            if (copyTo.FindVariable(kColor1EnabledVariableName).Value == copyFrom.FindVariable(kColor1EnabledVariableName).Value &&
                copyTo.FindVariable(kColor2EnabledVariableName).Value == copyFrom.FindVariable(kColor2EnabledVariableName).Value &&
                copyTo.FindVariable(kColor3EnabledVariableName).Value == copyFrom.FindVariable(kColor3EnabledVariableName).Value &&
                copyTo.FindVariable(kColor4EnabledVariableName).Value == copyFrom.FindVariable(kColor4EnabledVariableName).Value)
            {
                copyTo.FindVariable(kColor1VariableName).Value = copyFrom.FindVariable(kColor1VariableName).Value;
                copyTo.FindVariable(kColor2VariableName).Value = copyFrom.FindVariable(kColor2VariableName).Value;
                copyTo.FindVariable(kColor3VariableName).Value = copyFrom.FindVariable(kColor3VariableName).Value;
                copyTo.FindVariable(kColor4VariableName).Value = copyFrom.FindVariable(kColor4VariableName).Value;
            }
        }

        /// <summary>
        /// Randomly mutates a layer's preset. isMarking selects the complate section and turns on
        /// the transform mutations. tryMutateMarkingLayerType allows a type change,
        /// forceTryMutateOpacity skips the opacity threshold and raises the ceiling to 1, and
        /// setInitialScale restarts scale from the default. The preset string is rebuilt only if
        /// something changed.
        /// </summary>
        private static void MutateLayerColorOpacityAndType(CASPartPreset peltLayer, bool isMarking, bool tryMutateMarkingLayerType, bool forceTryMutateOpacity,
            bool setInitialScale, Random rnd)
        {
            ResourceKey peltLayerKey = peltLayer.mPart.Key;
            ResourceKey baseLayerKey = OutfitUtils.BaseKeyFromResourceKey(peltLayerKey);

            KeyValuePair<string, Dictionary<string, Complate>> pairEntry = OutfitUtils.GetPresetEntryFromPresetString(GetPresetStringSafe(baseLayerKey, ref peltLayer.mPresetString));

            Complate complate;

            // A preset without the expected section is left untouched.
            if (!pairEntry.Value.TryGetValue(isMarking ? kMarkingLayerComplateName : kPeltRegionComplateName, out complate))
                return;

            bool hasMutated = false;

            Complate.Variable opacityVar = complate.FindVariable(kOpacityVariableName);
            float opacity = float.Parse(opacityVar.Value);
            // With the defaults, opacity only mutates when it is at or below 0.8. Then it has a
            // 0.2 chance to become uniform in [0.2, 0.8]. For example, a draw of 0.5 gives 0.2 +
            // 0.5*0.6 = 0.5. When forced, the range becomes [0.2, 1], so the same draw gives 0.6.
            if (forceTryMutateOpacity || opacity <= kPeltLayerOpacityMutation[0])
            {
                if (rnd.NextDouble() <= kPeltLayerOpacityMutation[1])
                {
                    float maximumMaximumOpacity = kPeltLayerOpacityMutation[3];
                    if (forceTryMutateOpacity)
                        maximumMaximumOpacity = 1.0f;
                    float randomScale = maximumMaximumOpacity - kPeltLayerOpacityMutation[2];
                    float randomScalar = (((float)rnd.NextDouble()) * randomScale) + kPeltLayerOpacityMutation[2];
                    opacityVar.Value = CASLogic.MakeRenderSafeFloatString(randomScalar);
                    hasMutated = true;
                }
            }

            // The new colors come from a random preset of the same base part, through
            // CopyComplateColors. The preset index is drawn with RandomUtil rather than rnd.
            if (rnd.NextDouble() <= kPeltLayerColorMutateToRandomCAPPresetChance)
            {
                uint numPresets = CASUtils.PartDataNumPresets(baseLayerKey);
                if (numPresets > 0)
                {
                    uint index = (uint)RandomUtil.GetInt((int)numPresets - 1);
                    string mutatedPresetString = CASUtils.PartDataGetPreset(baseLayerKey, index);
                    if (!string.IsNullOrEmpty(mutatedPresetString))
                    {
                        KeyValuePair<string, Dictionary<string, Complate>> mutatedPairEntry = OutfitUtils.GetPresetEntryFromPresetString(mutatedPresetString);
                        Complate mutatedComplate = mutatedPairEntry.Value[isMarking ? kMarkingLayerComplateName : kPeltRegionComplateName];
                        CopyComplateColors(complate, mutatedComplate);
                        hasMutated = true;
                    }
                }
            }

            if (isMarking)
            {
                // Rotation shifts by a uniform amount in [-80, 80] and wraps into [-180, 180]. For
                // example, 150 + 60 = 210 becomes -150.
                if (rnd.NextDouble() <= kMarkingLayerRotationMutation[0])
                {
                    Complate.Variable rotationVar = complate.FindVariable(kRotationVariableName);
                    float currentRotation = float.Parse(rotationVar.Value);

                    float rangeBetweenMinAndMaxMutate = kMarkingLayerRotationMutation[2] - kMarkingLayerRotationMutation[1];
                    float randomScalar = (float)(rnd.NextDouble() * rangeBetweenMinAndMaxMutate) + kMarkingLayerRotationMutation[1];

                    float mutatedRotation = randomScalar + currentRotation;
                    if (mutatedRotation > 180)
                        mutatedRotation -= 360;
                    if (mutatedRotation < -180)
                        mutatedRotation += 360;
                    rotationVar.Value = CASLogic.MakeRenderSafeFloatString(mutatedRotation);

                    hasMutated = true;
                }

                // X and Y scale are each shifted by their own draw in [-0.1, 0.1] and clamped to
                // [0.1, 5]. When setInitialScale is set, the stored values are ignored and both
                // start from CAPCCMAdvanced.kInitialMarkingScale.
                if (setInitialScale || rnd.NextDouble() <= kMarkingLayerScaleMutation[0])
                {
                    float rangeBetweenMinAndMaxMutate = kMarkingLayerScaleMutation[2] - kMarkingLayerScaleMutation[1];

                    Complate.Variable xScaleVar = complate.FindVariable(kScaleXVariableName);
                    float currentScaleX = CAPCCMAdvanced.kInitialMarkingScale;
                    if (!setInitialScale)
                        currentScaleX = float.Parse(xScaleVar.Value);
                    float randomScalarX = (float)(rnd.NextDouble() * rangeBetweenMinAndMaxMutate) + kMarkingLayerScaleMutation[1];

                    float mutatedScaleX = MathUtils.Clamp(randomScalarX + currentScaleX, kMarkingLayerScaleMutation[3], kMarkingLayerScaleMutation[4]);
                    xScaleVar.Value = CASLogic.MakeRenderSafeFloatString(mutatedScaleX);

                    Complate.Variable yScaleVar = complate.FindVariable(kScaleYVariableName);
                    float currentScaleY = CAPCCMAdvanced.kInitialMarkingScale;
                    if (!setInitialScale)
                        currentScaleY = float.Parse(yScaleVar.Value);
                    float randomScalarY = (float)(rnd.NextDouble() * rangeBetweenMinAndMaxMutate) + kMarkingLayerScaleMutation[1];

                    float mutatedScaleY = MathUtils.Clamp(randomScalarY + currentScaleY, kMarkingLayerScaleMutation[3], kMarkingLayerScaleMutation[4]);
                    yScaleVar.Value = CASLogic.MakeRenderSafeFloatString(mutatedScaleY);

                    hasMutated = true;
                }

                // Translation is stored as "x,y". Each component shifts by [-0.5, 0.5] and is
                // clamped to [-5, 5]. If the value does not parse, translation is left alone. The
                // locals named for scale here hold translation components.
                if (rnd.NextDouble() <= kMarkingLayerTranslationMutation[0])
                {
                    float rangeBetweenMinAndMaxMutate = kMarkingLayerTranslationMutation[2] - kMarkingLayerTranslationMutation[1];

                    Complate.Variable translationVar = complate.FindVariable(kTranslationVariableName);
                    List<float> currentTranslations;
                    if (ParserFunctions.ParseCommaSeperatedFloat(translationVar.Value, out currentTranslations))
                    {
                        float currentScaleX = currentTranslations[0];
                        float randomScalarX = (float)(rnd.NextDouble() * rangeBetweenMinAndMaxMutate) + kMarkingLayerTranslationMutation[1];

                        float mutatedScaleX = MathUtils.Clamp(randomScalarX + currentScaleX, kMarkingLayerTranslationMutation[3], kMarkingLayerTranslationMutation[4]);

                        float currentScaleY = currentTranslations[1];
                        float randomScalarY = (float)(rnd.NextDouble() * rangeBetweenMinAndMaxMutate) + kMarkingLayerTranslationMutation[1];

                        float mutatedScaleY = MathUtils.Clamp(randomScalarY + currentScaleY, kMarkingLayerTranslationMutation[3], kMarkingLayerTranslationMutation[4]);

                        translationVar.Value = string.Format("{0},{1}", CASLogic.MakeRenderSafeFloatString(mutatedScaleX), CASLogic.MakeRenderSafeFloatString(mutatedScaleY));
                        hasMutated = true;
                    }
                }

                // The type change keeps the layer index, and the layer keeps its current preset
                // string.
                if (tryMutateMarkingLayerType && rnd.NextDouble() <= kMarkingLayerTypeMutationChance)
                {
                    CASPart randomMarkingLayer = GetRandomMarkingLayer(peltLayer.mPart.AgeGenderSpecies, rnd);
                    if (randomMarkingLayer.Key != ResourceKey.kInvalidResourceKey)
                    {
                        uint layer = OutfitUtils.LayerFromResourceKey(peltLayerKey);
                        ResourceKey mutatedKey = OutfitUtils.ResourceKeyFromBaseKeyAndLayer(randomMarkingLayer.Key, layer);
                        peltLayer.mPart = new CASPart(mutatedKey);
                    }
                }
            }

            // The edited complate is processed and then serialized back into mPresetString. The
            // whole parsed entry is used, so the other sections keep their values.
            if (hasMutated)
            {
                complate.Process();
                peltLayer.mPresetString = OutfitUtils.GetPresetStringFromPresetEntry(pairEntry);
            }
        }

        /// <summary>
        /// Builds the pet's coat layers from all ancestors. Parents are shuffled and processed
        /// before the shuffled grandparents, so whoever comes first claims a region and later
        /// ancestors meet the conflict rules. The collected layers are renumbered in order. There
        /// is a small chance of adding one fresh marking on top, and the coat is validated at the
        /// end.
        /// </summary>
        private static void InheritPeltLayers(SimBuilder target, IEnumerable<SimDescription> parentsEnumerable, IEnumerable<SimDescription> grandparentsEnumerable,
            Random rnd)
        {
            // Every resourcekey to discover those parts from source sims so we don't duplicate any.
            PeltLayerSortHelper peltLayerSortHelper = new PeltLayerSortHelper();

            List<SimDescription> parents = new List<SimDescription>(parentsEnumerable);
            List<SimDescription> grandparents = new List<SimDescription>(grandparentsEnumerable);
            RandomUtil.RandomizeListOfObjects(parents, rnd);
            RandomUtil.RandomizeListOfObjects(grandparents, rnd);

            foreach (SimDescription parent in parents)
            {
                InsertPeltLayers(parent, peltLayerSortHelper, kPeltLayerInheritFromParentsChance, rnd);
            }

            foreach (SimDescription grandparent in grandparents)
            {
                InsertPeltLayers(grandparent, peltLayerSortHelper, kPeltLayerInheritFromGrandparentsChance, rnd);
            }

            uint layer;
            // layer receives the highest index handed out, which is used to place any new marking
            // above all inherited layers.
            List<CASPartPreset> allPrequalifiedPeltLayers = peltLayerSortHelper.GetAllPeltLayers(out layer);

            foreach (CASPartPreset markingLayer in allPrequalifiedPeltLayers)
            {
                if (target.AddPart(markingLayer.mPart))
                {
                    string presetString = markingLayer.mPresetString;
                    if (!string.IsNullOrEmpty(presetString))
                        OutfitUtils.ApplyPresetStringToPart(target, markingLayer.mPart, presetString);
                }
            }

            if (rnd.NextDouble() <= kMarkingLayerAddNewChance)
            {
                CASPart randomMarkingLayer = GetRandomMarkingLayer(target.Species, rnd);
                ResourceKey randomMarkingLayerKey = randomMarkingLayer.Key;
                if (randomMarkingLayerKey != ResourceKey.kInvalidResourceKey)
                {
                    // With four inherited layers, the new marking goes at index 5.
                    randomMarkingLayer = new CASPart(OutfitUtils.ResourceKeyFromBaseKeyAndLayer(randomMarkingLayerKey, layer + 1));
                    if (target.AddPart(randomMarkingLayer))
                    {
                       uint numMutationPresets = CASUtils.PartDataNumPresets(randomMarkingLayerKey);
                       if (numMutationPresets > 0)
                       {
                           uint randomPresetIndex = (uint)rnd.Next((int)numMutationPresets);
                           string randomPresetComplate = CASUtils.PartDataGetPreset(randomMarkingLayerKey, randomPresetIndex);
                           CASPartPreset mutatedMarkingLayer = new CASPartPreset(randomMarkingLayer, randomPresetComplate);
                           // A fresh marking uses a random preset of its own, then has its opacity
                           // forced and its scale reset to the initial value before further random
                           // mutation.
                           MutateLayerColorOpacityAndType(mutatedMarkingLayer, true, false, true, true, rnd);
                           OutfitUtils.ApplyPresetStringToPart(target, randomMarkingLayer, mutatedMarkingLayer.mPresetString);
                       }
                    }
                }
            }

            // Runs after every layer is added, so validation sees the final coat.
            OutfitUtils.ValidatePetCoat(target, "Pet Genetics");
        }

        /// <summary>
        /// Gives the pet its eye color. There is a small chance of skipping inheritance entirely.
        /// Otherwise a two-colored mix of two ancestors is made with the split chance when more
        /// than one ancestor exists, else one ancestor's eyes are cloned. If nothing is added, the
        /// default same-color eye part is used.
        /// </summary>
        private static void InheritEyeColor(SimBuilder target, IEnumerable<SimDescription> parentsEnumerable, IEnumerable<SimDescription> grandparentsEnumerable, Random rnd)
        {
            bool addedEyes = false;
            if (rnd.NextDouble() > kEyeColorMutateToDefaultPresetChance)
            {
                List<SimDescription> parents = new List<SimDescription>(parentsEnumerable);
                List<SimDescription> grandparents = new List<SimDescription>(grandparentsEnumerable);

                int grandparentsNum = grandparents.Count;
                int ancestorsNum = parents.Count + grandparentsNum;
                if (ancestorsNum > 1 && rnd.NextDouble() <= kEyeColorInheritSplitColorChance)
                {
                    SimDescription[] eyeColorAncestors = new SimDescription[2];

                    // Pick 2 unique eyecolor source parents.  Hopefully at least one was valid.
                    for (int i = 0; i < 2; ++i)
                    {
                        if (grandparentsNum > 0)
                        {
                            // A grandparent is picked when any remain and either no parents are
                            // left or the grandparent chance hits. Picked ancestors are removed,
                            // so the two sources are distinct. With two parents and no
                            // grandparents, each parent supplies one eye.
                            if (parents.Count <= 0 || rnd.NextDouble() <= kEyeColorInheritFromGrandparentsChance)
                            {
                                eyeColorAncestors[i] = grandparents[rnd.Next(0, grandparentsNum)];
                                grandparents.Remove(eyeColorAncestors[i]);
                                --grandparentsNum;
                                continue;
                            }
                        }

                        eyeColorAncestors[i] = parents[rnd.Next(0, parents.Count)];
                        parents.Remove(eyeColorAncestors[i]);
                    }

                    addedEyes = MixEyeColor(target, eyeColorAncestors[0], eyeColorAncestors[1], rnd);

                }
                else
                {
                    // Passing null as the Random turns off CloneEyeColor's mutation branch, so the
                    // ancestor's eye part and preset are copied as they are.
                    addedEyes = CloneEyeColor(target, GetRandomParentOrGrandparentAncestor(parents, grandparents, rnd, kEyeColorInheritFromGrandparentsChance), null);
                }
            }

            // Set the baby pet to it's default eye color
            if (!addedEyes)
            {
                // Get default blue eye part
                ResourceKey babyPetBlueEyeGrayKey = new ResourceKey(
                    GetSpeciesAndAgeSpecificPartHash(kEyeColorSamePartName, target.Species, CASAgeGenderFlags.Adult),
                    0x034AEECB, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
                CASPart babyPetBlueEyeGray = new CASPart(babyPetBlueEyeGrayKey);
                if (babyPetBlueEyeGray.Key != ResourceKey.kInvalidResourceKey)
                    OutfitUtils.AddPartAndPreset(target, babyPetBlueEyeGray, true);
            }
        }

        /// <summary>
        /// Returns one pair of eye tint colors from an ancestor's eye preset. A same-color eye part
        /// gives tints A and B. A mixed eye part gives A and B or C and D with equal odds, so a
        /// split-eyed ancestor passes on one of its two eyes.
        /// </summary>
        private static void GetTwoColorsFromCASEyePreset(CASPartPreset eyeColorPreset, Random rnd, out string color1, out string color2)
        {
            KeyValuePair<string, Dictionary<string, Complate>> pairEntry = OutfitUtils.GetPresetEntryFromPresetString(GetPresetStringSafe(eyeColorPreset.mPart.Key, ref eyeColorPreset.mPresetString));
            Complate eyeTintComplate = pairEntry.Value[kEyeTintPresetName];

            ulong eyeColorSameHash = GetSpeciesAndAgeSpecificPartHash(kEyeColorSamePartName, eyeColorPreset.mPart.Species, CASAgeGenderFlags.Adult);
            if (eyeColorPreset.mPart.Key.InstanceId == eyeColorSameHash || rnd.NextDouble() <= .5f)
            {
                color1 = eyeTintComplate.FindVariable(kEyeColor1VariableName).Value;
                color2 = eyeTintComplate.FindVariable(kEyeColor2VariableName).Value;
            }
            else
            {
                color1 = eyeTintComplate.FindVariable(kEyeColor3VariableName).Value;
                color2 = eyeTintComplate.FindVariable(kEyeColor4VariableName).Value;
            }
        }

        /// <summary>
        /// Needs an Eye part on both ancestors. It builds the mixed eye part with tints A and B
        /// from the left source and C and D from the right, on top of that part's default preset.
        /// Returns true only when the part was added.
        /// </summary>
        private static bool MixEyeColor(SimBuilder target, SimDescription leftEyeSource, SimDescription rightEyeSource, Random rnd)
        {
            CASPartPreset leftEyeSourcePreset;
            CASPartPreset rightEyeSourcePreset;

            if (TryGetCASPartPresetOfBodyType(leftEyeSource, BodyTypes.Eye, out leftEyeSourcePreset)
                && TryGetCASPartPresetOfBodyType(rightEyeSource, BodyTypes.Eye, out rightEyeSourcePreset))
            {
                string leftTargetColor;
                string leftTargetOpacity;
                GetTwoColorsFromCASEyePreset(leftEyeSourcePreset, rnd, out leftTargetColor, out leftTargetOpacity);

                string rightTargetColor;
                string rightTargetOpacity;
                GetTwoColorsFromCASEyePreset(rightEyeSourcePreset, rnd, out rightTargetColor, out rightTargetOpacity);

                ResourceKey conceptArtEyeKey = new ResourceKey(
                    GetSpeciesAndAgeSpecificPartHash(kEyeColorMixedPartName, target.Species, CASAgeGenderFlags.Adult),
                    0x034AEECB, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));

                CASPart conceptArtEye = new CASPart(conceptArtEyeKey);
                // An instance id of zero means the hash helper found no name for this species.
                if (conceptArtEye.Key.InstanceId != 0 && target.AddPart(conceptArtEye))
                {
                    string currentPresetString = CASUtils.PartDataGetDefaultPreset(conceptArtEye.Key);
                    KeyValuePair<string, Dictionary<string, Complate>> pairEntry = OutfitUtils.GetPresetEntryFromPresetString(currentPresetString);
                    Complate conceptArtComplate = pairEntry.Value[kEyeTintPresetName];
                    conceptArtComplate.FindVariable(kEyeColor1VariableName).Value = leftTargetColor;
                    conceptArtComplate.FindVariable(kEyeColor2VariableName).Value = leftTargetOpacity;
                    conceptArtComplate.FindVariable(kEyeColor3VariableName).Value = rightTargetColor;
                    conceptArtComplate.FindVariable(kEyeColor4VariableName).Value = rightTargetOpacity;
                    conceptArtComplate.Process();
                    OutfitUtils.ApplyPresetEntryToPart(target, conceptArtEye, pairEntry);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the ancestor's Eye part and preset. When a Random is given and the mutation
        /// chance hits, the part is added through AddPartAndPreset instead of getting the
        /// ancestor's preset string. Returns false if the ancestor has no Eye part or AddPart
        /// rejects it.
        /// </summary>
        private static bool CloneEyeColor(SimBuilder target, SimDescription cloneFrom, Random rnd)
        {
            CASPartPreset casPartPreset;
            if (TryGetCASPartPresetOfBodyType(cloneFrom, BodyTypes.Eye, out casPartPreset))
            {
                if (rnd != null && rnd.NextDouble() <= kSameEggMutateEyeColorToCAPPresetChance)
                {
                    return OutfitUtils.AddPartAndPreset(target, casPartPreset.mPart, true);
                }
                else
                {
                    if (target.AddPart(casPartPreset.mPart))
                    {
                        if (!string.IsNullOrEmpty(casPartPreset.mPresetString))
                            OutfitUtils.ApplyPresetStringToPart(target, casPartPreset.mPart, casPartPreset.mPresetString);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds species parts. Dogs get ears, tail, nose color, fur shape and curliness, and cats
        /// the same without ears. Horses get hair colors, then occult-matched hairstyles, then, for
        /// unicorns, beard color and horn. Only horses produce SpeciesSpecificData; other species
        /// return null.
        /// </summary>
        private static SpeciesSpecificData InheritSpeciesSpecificParts(SimBuilder target, List<SimDescription> parentSims, List<SimDescription> grandparents,
            Random rnd, OccultTypes occult)
        {
            SpeciesSpecificData speciesData = null;

            switch (target.Species)
            {
                case CASAgeGenderFlags.Dog:
                case CASAgeGenderFlags.LittleDog:
                    {
                        CloneDogEars(target, GetRandomParentOrGrandparentAncestor(parentSims, grandparents, rnd, kDogEarInheritFromGrandparentsChance));

                        CloneCatDogTail(target, GetRandomParentOrGrandparentAncestor(parentSims, grandparents, rnd, kTailInheritFromGrandparentsChance));

                        CloneCatDogNoseColor(target, GetRandomParentOrGrandparentAncestor(parentSims, grandparents, rnd, kNoseColorInheritFromGrandparentsChance), rnd);

                        InheritCatDogFurShape(target, parentSims, grandparents, rnd);

                        InheritCatDogFurCurliness(target, parentSims, grandparents, rnd);
                        break;
                    }
                case CASAgeGenderFlags.Cat:
                    {
                        CloneCatDogTail(target, GetRandomParentOrGrandparentAncestor(parentSims, grandparents, rnd, kTailInheritFromGrandparentsChance));

                        CloneCatDogNoseColor(target, GetRandomParentOrGrandparentAncestor(parentSims, grandparents, rnd, kNoseColorInheritFromGrandparentsChance), rnd);

                        InheritCatDogFurShape(target, parentSims, grandparents, rnd);

                        InheritCatDogFurCurliness(target, parentSims, grandparents, rnd);
                        break;
                    }
                case CASAgeGenderFlags.Horse:
                    {
                        speciesData = new SpeciesSpecificData();

                        // Hair colors are inherited before hairstyles. InheritHorseHairStyles
                        // reads HasValidHoofHairColorSource, and the color adjustment applied when
                        // parts are added relies on the colors gathered here.
                        SimDescription hairColorManeSim = GetRandomParentOrGrandparentAncestor(parentSims, grandparents, rnd, kHorseHairColorInheritFromGrandparentsChance[0]);
                        SimDescription hairColorTailSim = GetRandomParentOrGrandparentAncestor(parentSims, grandparents, rnd, kHorseHairColorInheritFromGrandparentsChance[1]);
                        SimDescription hairColorHoofSim = GetRandomParentOrGrandparentAncestor(parentSims, grandparents, rnd, kHorseHairColorInheritFromGrandparentsChance[2]);
                        InheritHorseHairColors(target, hairColorManeSim, hairColorTailSim, hairColorHoofSim, speciesData);

                        // If no parent shares the foal's occult type, all parents are used
                        // instead. Grandparents get no such fallback, so an empty matching list
                        // means a grandparent is never chosen.
                        List<SimDescription> matchingOccultManeList = GetSimsThatMatchOccult(parentSims, occult);
                        if (matchingOccultManeList.Count == 0)
                            matchingOccultManeList = parentSims;
                        List<SimDescription> matchingOccultGrandparentList = GetSimsThatMatchOccult(grandparents, occult);
                        SimDescription hairstyleManeSim = GetRandomParentOrGrandparentAncestor(matchingOccultManeList, matchingOccultGrandparentList, rnd, kHorseHairstyleInheritFromGrandparentsChance[0]);
                        SimDescription hairstyleTailSim = GetRandomParentOrGrandparentAncestor(matchingOccultManeList, matchingOccultGrandparentList, rnd, kHorseHairstyleInheritFromGrandparentsChance[1]);
                        SimDescription hairstyleHoofSim = GetRandomParentOrGrandparentAncestor(matchingOccultManeList, matchingOccultGrandparentList, rnd, kHorseHairstyleInheritFromGrandparentsChance[2]);
                        InheritHorseHairStyles(target, hairstyleManeSim, hairstyleTailSim, hairstyleHoofSim, speciesData);

                        if (occult == OccultTypes.Unicorn)
                        {
                            SimDescription hairColorBeardSim = GetRandomParentOrGrandparentAncestor(matchingOccultManeList, matchingOccultGrandparentList, rnd, kUnicornBeardColorInheritFromGrandparentsChance);
                            InheritUnicornBeardColor(target, hairColorBeardSim, speciesData);
                            SimDescription unicornHornSim = GetRandomParentOrGrandparentAncestor(matchingOccultManeList, matchingOccultGrandparentList, rnd, kUnicornHornStyleInheritFromGrandparentsChance);
                            InheritUnicornHorn(target, unicornHornSim, speciesData);
                        }
                        break;
                    }
            }
            return speciesData;
        }

        /// <summary>
        /// For OccultTypes.None, keeps Sims with no occult type at all. Otherwise keeps Sims that
        /// have the given type.
        /// </summary>
        private static List<SimDescription> GetSimsThatMatchOccult(List<SimDescription> simDescriptions, OccultTypes occult)
        {
            List<SimDescription> matchingOccult = new List<SimDescription>();
            foreach (var simDescription in simDescriptions)
            {
                OccultManager occultManager = simDescription.OccultManager;
                if (occult == OccultTypes.None)
                {
                    if (occultManager == null || !occultManager.HasAnyOccultType())
                        matchingOccult.Add(simDescription);
                }
                else if (occultManager != null && occultManager.HasOccultType(occult))
                    matchingOccult.Add(simDescription);
            }

            return matchingOccult;
        }

        /// <summary>
        /// Picks a grandparent uniformly with grandParentChance when any exist, otherwise a uniform
        /// parent. At 0.1 with two grandparents, each grandparent is picked 5% of the time. Callers
        /// must pass at least one parent for the parent branch to have a Sim to return.
        /// </summary>
        private static SimDescription GetRandomParentOrGrandparentAncestor(List<SimDescription> parents, List<SimDescription> grandparents, Random rnd, float grandParentChance)
        {
            int grandparentsCount = grandparents.Count;
            if (grandparentsCount > 0 && rnd.NextDouble() <= grandParentChance)
            {
                return grandparents[rnd.Next(0, grandparentsCount)];
            }
            return parents[rnd.Next(0, parents.Count)];
        }

        /// <summary>
        /// Same-egg version: dog and cat parts come only from the egg lead. The egg lead's
        /// curliness still varies through rnd, and its nose color is reused when its skin tone has
        /// the expected instance id. Other species get no parts here.
        /// </summary>
        private static void CloneSpeciesSpecificParts(SimBuilder target, SimDescription eggLead, Random rnd)
        {
            switch (target.Species)
            {
                case CASAgeGenderFlags.Dog:
                case CASAgeGenderFlags.LittleDog:
                {
                    CloneDogEars(target, eggLead);
                    CloneCatDogTail(target, eggLead);
                    CloneCatDogFurCurliness(target, eggLead, eggLead, rnd);
                    CloneCatDogNoseColor(target, eggLead, rnd);
                    break;
                }
                case CASAgeGenderFlags.Cat:
                {
                    CloneCatDogTail(target, eggLead);
                    CloneCatDogFurCurliness(target, eggLead, eggLead, rnd);
                    CloneCatDogNoseColor(target, eggLead, rnd);
                    break;
                }
            }
        }
        #endregion
        #endregion

        #region Parts
        #region Parts helper functions

        /// <summary>
        /// Adds a species letter and then an age letter in front of the name, so the age letter
        /// comes first, and hashes the result. For example, Dog at Adult turns "EarsUp" into
        /// "dEarsUp" and then "adEarsUp". Elder, and Adult combined with Elder, share the adult
        /// letter. Other species or ages return 0.
        /// </summary>
        public static ulong GetSpeciesAndAgeSpecificPartHash(string partName, CASAgeGenderFlags species, CASAgeGenderFlags age)
        {
            switch (species)
            {
                case CASAgeGenderFlags.Dog:
                    partName = 'd' + partName;
                    break;
                case CASAgeGenderFlags.LittleDog:
                    partName = 'l' + partName;
                    break;
                case CASAgeGenderFlags.Cat:
                    partName = 'c' + partName;
                    break;
                case CASAgeGenderFlags.Horse:
                    partName = 'h' + partName;
                    break;
                default:
                    return 0;
            }

            switch (age)
            {
                case CASAgeGenderFlags.Child:
                    partName = 'c' + partName;
                    break;
                case CASAgeGenderFlags.Adult:
                case CASAgeGenderFlags.Elder:
                case CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder:
                    partName = 'a' + partName;
                    break;
                default:
                    return 0;
            }
            return ResourceUtils.HashString64(partName);
        }
        #endregion

        #region Clone Functions
        /// <summary>
        /// Any ear part that does not match the "up" hash for its own species and age is treated as
        /// "down". The matching shape is then rebuilt for the target's species and age, so a puppy
        /// can take an adult parent's ear shape.
        /// </summary>
        public static CASPart GetAgeAppropriateEars(SimBuilder target, CASPart ear)
        {
            string earName = kEarsDownPartName;

            if (ear.Key.InstanceId == GetSpeciesAndAgeSpecificPartHash(kEarsUpPartName, ear.Species, ear.Age))
            {
                earName = kEarsUpPartName;
            }

            ResourceKey earToAddKey = new ResourceKey(GetSpeciesAndAgeSpecificPartHash(earName, target.Species, target.Age),
                0x034AEECB, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));

            CASPart earToAdd = new CASPart(earToAddKey);
            return earToAdd;
        }

        private static void CloneDogEars(SimBuilder target, SimDescription cloneFrom)
        {
            CASPart ear;
            if (TryGetCASPartOfBodyType(cloneFrom, BodyTypes.Ears, out ear))
            {
                target.AddPart(GetAgeAppropriateEars(target, ear));
            }
        }
        /// <summary>
        /// Finds which named tail the source wears by hashing each name for the source's species
        /// and age, then rebuilds that tail for the target. For example, an adult dog's "TailCurl"
        /// becomes "cdTailCurl" for a dog child. Only cats use the cat list. An unrecognized tail
        /// gives a default CASPart, which the caller skips.
        /// </summary>
        public static CASPart GetAgeAppropriateTail(SimBuilder target, CASPart tail)
        {
            string[] tailStringArray = kDogTailPartNames;

            if (tail.Species == CASAgeGenderFlags.Cat)
                tailStringArray = kCatTailPartNames;

            string tailToAddString = null;
            foreach (string tailString in tailStringArray)
            {
                if (tail.Key.InstanceId == GetSpeciesAndAgeSpecificPartHash(tailString, tail.Species, tail.Age))
                {
                    tailToAddString = tailString;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(tailToAddString))
            {
                ResourceKey tailToAddKey = new ResourceKey(
                    GetSpeciesAndAgeSpecificPartHash(tailToAddString, target.Species, target.Age),
                    0x034AEECB, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
                CASPart tailToAdd = new CASPart(tailToAddKey);
                return tailToAdd;
            }
            return new CASPart();
        }

        private static void CloneCatDogTail(SimBuilder target, SimDescription cloneFrom)
        {
            CASPart tail;
            if (TryGetCASPartOfBodyType(cloneFrom, BodyTypes.HairAccessoryBack, out tail))
            {
                CASPart newTail = GetAgeAppropriateTail(target, tail);
                if (newTail.Key != ResourceKey.kInvalidResourceKey)
                {
                    target.AddPart(newTail);
                }
            }
        }

        /// <summary>
        /// Keeps the ancestor's skin tone and index only when the key has one fixed instance id.
        /// Otherwise the pet gets that instance with type 0x0354796A and group 0, and a random
        /// index in [0, 1).
        /// </summary>
        private static void CloneCatDogNoseColor(SimBuilder target, SimDescription cloneFrom, Random rnd)
        {
            ResourceKey skinToneKey = cloneFrom.SkinToneKey;
            float skinToneIndex = cloneFrom.SkinToneIndex;

            if (skinToneKey == ResourceKey.kInvalidResourceKey
                || skinToneKey.InstanceId != 3067435768076268991ul)
            {
                skinToneKey = new ResourceKey(3067435768076268991ul, 0x0354796A, 0);
                skinToneIndex = (float)rnd.NextDouble(); 
            }

            target.SkinTone = skinToneKey;
            target.SkinToneIndex = skinToneIndex;
        }
        #endregion

        #region Inherit functions

        /// <summary>
        /// If the target's age flag is lower than the part's, only the part's ParentKey variant is
        /// tried, and it is added only if its age equals the target's. Otherwise nothing is added.
        /// If the target is not younger, the part itself is added. Either way the hair colors are
        /// applied after a successful add.
        /// </summary>
        private static void AddAgeAppropriateHairstylePartToHorse(SimBuilder target, CASPart part, SpeciesSpecificData speciesSpecificData)
        {
            if (target.Age < part.Age)
            {
                ResourceKey parentKey = part.ParentKey;
                if (parentKey != ResourceKey.kInvalidResourceKey)
                {
                    CASPart parentPart = new CASPart(parentKey);

                    if (parentPart.Age == target.Age)
                    {
                        if (target.AddPart(parentPart))
                        {
                            OutfitUtils.AdjustPresetForHorseHairColor(target, parentPart, speciesSpecificData);
                            return;
                        }
                    }
                }
            }
            else
            {
                if (target.AddPart(part))
                    OutfitUtils.AdjustPresetForHorseHairColor(target, part, speciesSpecificData);
            }
        }

        /// <summary>
        /// A younger target gets the foal horn only if that part's age equals the target's.
        /// Otherwise the source horn is used. The source's preset string is then applied to
        /// whichever part was added.
        /// </summary>
        private static void AddAgeAppropriateHornPartToHorse(SimBuilder target, CASPartPreset partPreset)
        {
            CASPart part = partPreset.mPart;
            if (target.Age < part.Age)
            {
                ResourceKey foalHornKey = new ResourceKey(OccultUnicorn.FoalHornHash, 0x034AEECB, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
                if (foalHornKey != ResourceKey.kInvalidResourceKey)
                {
                    CASPart foalHornPart = new CASPart(foalHornKey);

                    if (foalHornPart.Age == target.Age)
                    {
                        part = foalHornPart;
                    }
                }
            }

            if (target.AddPart(part))
            {
                if (!string.IsNullOrEmpty(partPreset.mPresetString))
                    OutfitUtils.ApplyPresetStringToPart(target, part, partPreset.mPresetString);
            }
        }

        private static void InheritHorseHairStyles(SimBuilder target, SimDescription maneSource, SimDescription tailSource, SimDescription hoofSource, SpeciesSpecificData speciesSpecificData)
        {
            CASPart parentMane;
            if (TryGetCASPartOfBodyType(maneSource, BodyTypes.HairAccessoryCollar, out parentMane))
            {
                // The genetic key stores the ancestor's own part key, even when the foal receives
                // an age-adjusted variant.
                speciesSpecificData.HorseGeneticManeKey = parentMane.Key;

                AddAgeAppropriateHairstylePartToHorse(target, parentMane, speciesSpecificData);
            }

            CASPart parentTail;
            if (TryGetCASPartOfBodyType(tailSource, BodyTypes.HairAccessoryBack, out parentTail))
            {
                speciesSpecificData.HorseGeneticTailKey = parentTail.Key;

                AddAgeAppropriateHairstylePartToHorse(target, parentTail, speciesSpecificData);
            }

            CASPart parentHoof;
            if (TryGetCASPartOfBodyType(hoofSource, BodyTypes.HairAccessoryBottom, out parentHoof))
            {
                speciesSpecificData.HorseGeneticHoofKey = parentHoof.Key;
                // Only when the color step found no hoof color source with a valid genetic key are
                // the hoof colors taken from this hoofstyle source.
                if (!speciesSpecificData.HasValidHoofHairColorSource)
                {
                    HorseManager hoofManager = hoofSource.HorseManager;
                    speciesSpecificData.HorseHoofHairColors = new Color[4];
                    for (int i = 0; i < 4; ++i)
                        speciesSpecificData.HorseHoofHairColors[i] = hoofManager.HoofHairColors[i].Genetic;
                }

                AddAgeAppropriateHairstylePartToHorse(target, parentHoof, speciesSpecificData);
            }
        }

        private static void InheritUnicornHorn(SimBuilder target, SimDescription hornSource, SpeciesSpecificData speciesSpecificData)
        {
            CASPartPreset parentHorn;
            if (TryGetCASPartPresetOfBodyType(hornSource, BodyTypes.AccessoryFaceModel, out parentHorn))
            {
                AddAgeAppropriateHornPartToHorse(target, parentHorn);
            }
        }

        /// <summary>
        /// Copies the Genetic component of all four colors from each chosen source. A source whose
        /// PetManager is not a HorseManager leaves that color array null.
        /// </summary>
        private static void InheritHorseHairColors(SimBuilder target, SimDescription maneColorSource, SimDescription tailColorSource, SimDescription hoofColorSource, SpeciesSpecificData speciesData)
        {
            HorseManager horseManeColorSource = maneColorSource.PetManager as HorseManager;
            HorseManager horseTailColorSource = tailColorSource.PetManager as HorseManager;
            HorseManager horseHoofColorSource = hoofColorSource.PetManager as HorseManager;

            if (horseManeColorSource != null)
            {
                speciesData.HorseManeHairColors = new Color[4];
                for (int i = 0; i < 4; ++i)
                    speciesData.HorseManeHairColors[i] = horseManeColorSource.ManeHairColors[i].Genetic;
            }

            if (horseTailColorSource != null)
            {
                speciesData.HorseTailHairColors = new Color[4];
                for (int i = 0; i < 4; ++i)
                    speciesData.HorseTailHairColors[i] = horseTailColorSource.TailHairColors[i].Genetic;
            }

            if (horseHoofColorSource != null)
            {
                // The hoof source counts as valid only if it has its own genetic hoof key.
                // InheritHorseHairStyles relies on this flag.
                if (horseHoofColorSource.GeneticHoofKey != ResourceKey.kInvalidResourceKey)
                    speciesData.HasValidHoofHairColorSource = true;
                speciesData.HorseHoofHairColors = new Color[4];
                for (int i = 0; i < 4; ++i)
                    speciesData.HorseHoofHairColors[i] = horseHoofColorSource.HoofHairColors[i].Genetic;
            }
        }

        private static void InheritUnicornBeardColor(SimBuilder target, SimDescription beardColorSource, SpeciesSpecificData speciesData)
        {
            HorseManager horseBeardColorSource = beardColorSource.PetManager as HorseManager;


            if (horseBeardColorSource != null)
            {
                speciesData.UnicornBeardHairColors = new Color[4];
                for (int i = 0; i < 4; ++i)
                    speciesData.UnicornBeardHairColors[i] = horseBeardColorSource.UnicornBeardHairColors[i].Genetic;
            }
        }
        #endregion

        #region Have functions
        /// <summary>
        /// Returns the first part of the body type, or a default CASPart. Callers detect a miss by
        /// checking BodyType again.
        /// </summary>
        private static CASPart FindCASPartOfBodyType(CASPart[] parts, BodyTypes bodyType)
        {
            foreach (CASPart part in parts)
            {
                if (part.BodyType == bodyType)
                    return part;
            }
            return new CASPart();
        }

        /// <summary>
        /// Reads from the first Everyday outfit only. A found part may come with a null or empty
        /// preset string, which callers check before applying it.
        /// </summary>
        private static bool TryGetCASPartPresetOfBodyType(SimDescription casPartSource, BodyTypes bodyType, out CASPartPreset foundPartPreset)
        {
            SimOutfit outfit = casPartSource.GetOutfit(OutfitCategories.Everyday, 0);
            if (outfit == null)
            {
                foundPartPreset = new CASPartPreset();
                return false;
            }

            CASPart foundPart = FindCASPartOfBodyType(outfit.Parts, bodyType);
            if (foundPart.BodyType == bodyType)
            {
                string preset = outfit.GetPartPreset(foundPart.Key);
                foundPartPreset = new CASPartPreset(foundPart, preset);
                return true;
            }

            foundPartPreset = new CASPartPreset();
            return false;
        }

        private static bool TryGetCASPartOfBodyType(SimDescription casPartSource, BodyTypes bodyType, out CASPart foundPart)
        {
            SimOutfit outfit = casPartSource.GetOutfit(OutfitCategories.Everyday, 0);
            if (outfit == null)
            {
                foundPart = new CASPart();
                return false;
            }

            foundPart = FindCASPartOfBodyType(outfit.Parts, bodyType);
            return foundPart.BodyType == bodyType;
        }
        #endregion
        #endregion

        #region Traits

        /// <summary>
        /// Traits with a zero availability flag are added directly to the baby as hidden traits
        /// when addHiddenTraits is true, except for one fixed trait guid. Any other trait goes into
        /// traitList only if it is valid for the baby's age and species.
        /// </summary>
        private static void AddTraitsFromTraitSource(SimDescription babyPet, List<Trait> traitList, ICollection<Trait> traitSource, bool addHiddenTraits)
        {
            CASAGSAvailabilityFlags agsFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(babyPet.Age | babyPet.Species);
            foreach (Trait trait in traitSource)
            {
                bool valUsedForSearching = trait.AgeSpeciesAvailabiltiyFlag == 0;
                if (addHiddenTraits && valUsedForSearching)
                {
                    if (trait.TraitGuid != 7744221293964775571ul)
                        babyPet.TraitManager.AddElement(trait.Guid, valUsedForSearching);
                }
                else if (trait.TraitValidForAgeSpecies(agsFlags))
                {
                    traitList.Add(trait);
                }
            }
        }

        /// <summary>
        /// Foals get UntrainedHorse before any random traits, so the later conflict checks take it
        /// into account.
        /// </summary>
        private static void AssignSpeciesAndAgeRequiredTraits(SimDescription pet)
        {
            if (pet.IsFoal)
            {
                pet.TraitManager.AddElement(TraitNames.UntrainedHorse);
            }
        }

        /// <summary>
        /// Builds three pools: traits that can be learned randomly and are installed for this age
        /// and species, parent traits, and grandparent traits. It then draws until
        /// kNumTraitsToAssign traits succeed or ten attempts pass.
        /// </summary>
        private static void AssignTraits(SimDescription newSim, SimDescription dad, SimDescription mom, Random pregoRandom)
        {
            AssignSpeciesAndAgeRequiredTraits(newSim);

            CASAGSAvailabilityFlags agsFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(newSim.Age | newSim.Species);

            // Create a list of all possible random traits for this genetic description.
            List<Trait> allPossibleBaseGameTraits = new List<Trait>();
            foreach (Trait trait in TraitManager.GetDictionaryTraits)
            {
                if (trait.CanBeLearnedRandomly
                    && trait.TraitValidForAgeSpecies(agsFlags)
                    && GameUtils.IsInstalled(trait.ProductVersion))
                {
                    allPossibleBaseGameTraits.Add(trait);
                }
            }

            List<Trait> momTraits = new List<Trait>();
            List<Trait> dadTraits = new List<Trait>();
            if (mom != null)
            {
                // The list named momTraits collects both parents' traits (with hidden traits added
                // directly), and dadTraits collects the grandparents' traits. This matches the
                // parent and grandparent weights below.
                AddTraitsFromTraitSource(newSim, momTraits, mom.TraitManager.List, true);
                Genealogy momGenealogy = mom.Genealogy;
                if (momGenealogy != null)
                {
                    foreach (var gen in momGenealogy.Parents)
                    {
                        SimDescription sd = gen.SimDescription;
                        if (sd != null && sd.TraitManager != null)
                            AddTraitsFromTraitSource(newSim, dadTraits, sd.TraitManager.List, false);
                    }
                }
            }

            if (dad != null)
            {
                AddTraitsFromTraitSource(newSim, momTraits, dad.TraitManager.List, true);
                Genealogy dadGenealogy = dad.Genealogy;
                if (dadGenealogy != null)
                {
                    foreach (var gen in dadGenealogy.Parents)
                    {
                        SimDescription sd = gen.SimDescription;
                        if (sd != null && sd.TraitManager != null)
                            AddTraitsFromTraitSource(newSim, dadTraits, sd.TraitManager.List, false);
                    }
                }
            }

            float[] outcomeChances = new float[] { kInheritTraitsFromParentChance, kInheritTraitsFromGrandparentsChance, kInheritTraitRandomChance };

            int traitsAssigned = 0;
            int numTries = 0;
            // The attempt cap ends the loop when pools run out of traits or every candidate
            // conflicts.
            while (traitsAssigned < kNumTraitsToAssign && numTries < 10)
            {
                // Empty pools get weight zero for the rest of the loop. With the defaults 60/30/10
                // and both pools filled, the odds are 60%, 30% and 10%. With both empty, the
                // random pool is the only choice.
                if (momTraits.Count <= 0)
                    outcomeChances[0] = 0;
                if (dadTraits.Count <= 0)
                    outcomeChances[1] = 0;

                int outcomeIndex = RandomUtil.GetWeightedIndex(outcomeChances, pregoRandom);

                bool addedTrait = false;
                switch (outcomeIndex)
                {
                    case 0:
                        addedTrait = AddGeneticTraitToPet(newSim, momTraits, pregoRandom);
                        break;
                    case 1:
                        addedTrait = AddGeneticTraitToPet(newSim, dadTraits, pregoRandom);
                        break;
                    default:
                        addedTrait = AddGeneticTraitToPet(newSim, allPossibleBaseGameTraits, pregoRandom);
                        break;
                }

                if (addedTrait)
                    ++traitsAssigned;
                ++numTries;
            }
        }

        /// <summary>
        /// Skips traits the pet already has or that conflict with its traits, then picks one
        /// weighted by RandomWeight. A successful pick is removed from the caller's pool so it is
        /// not offered again.
        /// </summary>
        private static bool AddGeneticTraitToPet(SimDescription pet, List<Trait> possibleTraits, Random rnd)
        {
            List<float> weights = new List<float>();
            List<Trait> validTraits = new List<Trait>();

            foreach (Trait trait in possibleTraits)
            {
                if (pet.TraitManager.HasElement(trait.Guid))
                    continue;
                Trait conflictingTrait;
                if (pet.TraitManager.IsConflictingTrait(trait.Guid, out conflictingTrait))
                {
                    continue;
                }

                validTraits.Add(trait);
                weights.Add(trait.RandomWeight);
            }

            if (validTraits.Count == 0)
                return false;

            int index = RandomUtil.GetWeightedIndex(weights, rnd);
            Trait randomTrait = validTraits[index];
            // Traits with a zero availability flag are added as hidden.
            bool hidden = randomTrait.AgeSpeciesAvailabiltiyFlag == 0;
            if (pet.TraitManager.AddElement(randomTrait.Guid, hidden))
            {
                possibleTraits.Remove(randomTrait);
                return true;
            }
            return false;
        }

        #endregion

        #region Skills

        /// <summary>
        /// Gives the baby the trick skill and force-learns each of the ancestor's tricks with a
        /// chance of 0.5 from a parent or 0.25 from a grandparent by default.
        /// </summary>
        private static void InheritDogTricks(SimDescription babyPet, TrickSkill ancestorTrickSkill, Random rnd, bool isGrandparent)
        {
            TrickSkill trickSkill = babyPet.SkillManager.AddElement(ancestorTrickSkill.Guid) as TrickSkill;
            if (trickSkill != null)
            {
                float dateSkillInheritChance = kInheritTrickFromParentChance;
                if (isGrandparent)
                    dateSkillInheritChance = kInheritTrickFromGrandparentChance;

                List<TrickSkill.TrickTypes> learnedTrickList = ancestorTrickSkill.GetLearnedTricks();

                foreach (TrickSkill.TrickTypes trickTypes in learnedTrickList)
                {
                    if (rnd.NextDouble() <= dateSkillInheritChance)
                    {
                        trickSkill.ForceLearnTrick(trickTypes);
                    }
                }
            }
        }

        /// <summary>
        /// Each of the ancestor's skills is rolled separately. Tricks are handed down whether or
        /// not the trick skill itself wins its roll.
        /// </summary>
        private static void InheritSkillsFromAncestor(SimDescription babypet, SimDescription ancestor, Random rnd, bool isGrandparent)
        {
            if (ancestor.SkillManager != null)
            {
                float dateSkillInheritChance = kInheritSkillFromParentChance;
                if (isGrandparent)
                    dateSkillInheritChance = kInheritSkillFromGrandparentChance;

                foreach (Skill skill in ancestor.SkillManager.List)
                {
                    TrickSkill trickSkill = skill as TrickSkill;
                    if (trickSkill != null)
                    {
                        InheritDogTricks(babypet, trickSkill, rnd, isGrandparent);
                    }
                    if (rnd.NextDouble() <= dateSkillInheritChance)
                    {
                        AddSkillToBabyPet(babypet, skill.Guid, skill.SkillLevel, rnd);
                    }
                }
            }
        }

        /// <summary>
        /// The level is drawn from [level-4, level+1) with the defaults, which is level-4 through
        /// level inclusive, then clamped to [0, max]. A level of 6 gives 2 to 6. A level of 2 gives
        /// -2 to 2, clamped to 0 to 2.
        /// </summary>
        private static void AddSkillToBabyPet(SimDescription babyPet, SkillNames skillName, int initialLevel, Random rnd)
        {
            Skill skill = babyPet.SkillManager.GetElement(skillName);

            int lowestSkillLevel = initialLevel - kInheritSkillAncestorSkillLeveloffsets[0];
            int highestSkillLevel = initialLevel + kInheritSkillAncestorSkillLeveloffsets[1] + 1;
            int initialSkillLevel = rnd.Next(lowestSkillLevel, highestSkillLevel);

            Skill staticSkill = SkillManager.GetStaticSkill(skillName);
            // Shouldn't happen
            if (staticSkill != null)
                initialSkillLevel = MathUtils.Clamp(initialSkillLevel, 0, staticSkill.MaxSkillLevel);

            // An existing skill is only raised, so a lower roll from a later ancestor never lowers
            // it.
            if (skill != null)
            {
                // Inherit higher skill.
                if (skill.SkillLevel < initialSkillLevel)
                    skill.ForceSkillLevelUp(initialSkillLevel);
                return;
            }

            // A roll of zero adds nothing, so weak ancestors may pass on no skill.
            if (initialSkillLevel > 0)
            {
                skill = babyPet.SkillManager.AddElement(skillName);
                if (skill != null)
                    skill.ForceSkillLevelUp(initialSkillLevel);
            }

        }

        /// <summary>
        /// Mom and her parents go first, then dad and his. Levels only rise, so the order changes
        /// just the random sequence, not the rule.
        /// </summary>
        private static void AssignSkills(SimDescription newSim, SimDescription dad, SimDescription mom, Random pregoRandom)
        {
            if (mom != null)
            {
                InheritSkillsFromAncestor(newSim, mom, pregoRandom, false);
                Genealogy momGenealogy = mom.Genealogy;
                if (momGenealogy != null)
                {
                    foreach (var gen in momGenealogy.Parents)
                    {
                        SimDescription sd = gen.SimDescription;
                        if (sd != null)
                            InheritSkillsFromAncestor(newSim, sd, pregoRandom, true);
                    }
                }
            }

            if (dad != null)
            {
                InheritSkillsFromAncestor(newSim, dad, pregoRandom, false);
                Genealogy dadGenealogy = dad.Genealogy;
                if (dadGenealogy != null)
                {
                    foreach (var gen in dadGenealogy.Parents)
                    {
                        SimDescription sd = gen.SimDescription;
                        if (sd != null)
                            InheritSkillsFromAncestor(newSim, sd, pregoRandom, true);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates a pet offspring. At least one parent must be supplied, because the inherit steps
        /// choose from the parent list.
        /// </summary>
        public static SimDescription MakePetDescendant(SimDescription dad, SimDescription mom, CASAgeGenderFlags age,
            CASAgeGenderFlags gender, CASAgeGenderFlags species, Random pregoRandom, bool updateGenealogy,
            SetName setNameType, int offspringIndex, OccultTypes occult)
        {
            SimBuilder builder = new SimBuilder();
            builder.Age = age;
            builder.Gender = gender;
            builder.Species = species;
            builder.TextureSize = 1024;
            builder.UseCompression = true;

            // -1 marks the home world as unset. Mom's world wins, then dad's, then the current
            // world.
            WorldName homeWorld = (WorldName)(-1);
            List<SimDescription> parentsList = new List<SimDescription>();

            if (mom != null)
            {
                // Mom is added first, which makes her source A when parent blend shapes are
                // interpolated.
                parentsList.Add(mom);
                homeWorld = mom.HomeWorld;
            }
            if (dad != null)
            {
                parentsList.Add(dad);
                if (homeWorld == (WorldName)(-1))
                    homeWorld = dad.HomeWorld;
            }

            if (homeWorld == (WorldName)(-1))
                homeWorld = GameUtils.GetCurrentWorld();

            List<SimDescription> grandparents = new List<SimDescription>();
            foreach (SimDescription parent in parentsList)
            {
                if (parent.Genealogy != null)
                {
                    foreach (Genealogy genealogy in parent.Genealogy.Parents)
                    {
                        SimDescription grandparent = genealogy.SimDescription;
                        // Grandparents are deduplicated, so a shared grandparent is not chosen
                        // more often.
                        if (grandparent != null && !grandparents.Contains(grandparent))
                            grandparents.Add(grandparent);
                    }
                }
            }

            // The order matters. Eyes, body shape and base pelt come before the pelt layers, and
            // ValidatePetCoat runs at the end of the layer step. Aging to elder comes after the
            // coat and before the species parts.
            InheritEyeColor(builder, parentsList, grandparents, pregoRandom);
            InheritBodyShape(builder, parentsList, grandparents, pregoRandom);
            InheritBasePeltLayer(builder, parentsList, grandparents, pregoRandom);
            InheritPeltLayers(builder, parentsList, grandparents, pregoRandom);

            if (age == CASAgeGenderFlags.Elder)
                CASLogic.MakePetElder(builder);

            SpeciesSpecificData speciesData = InheritSpeciesSpecificParts(builder, parentsList, grandparents, pregoRandom, occult);

            SimDescription simDesc = CreateAndModifyBabyPetSimDescription(builder, dad, mom, pregoRandom, updateGenealogy,
                setNameType, speciesData, offspringIndex, occult, homeWorld);

            return simDesc;
        }

        /// <summary>
        /// Copies the horse data onto the pet's HorseManager. Null color arrays and invalid keys
        /// are copied as they are.
        /// </summary>
        private static void SetSimDescriptionFromSpeciesSpecificData(SimDescription pet, SpeciesSpecificData speciesData)
        {
            CASAgeGenderFlags species = pet.Species;
            if (speciesData != null && species == CASAgeGenderFlags.Horse)
            {
                HorseManager horseManager = pet.PetManager as HorseManager;
                if (horseManager != null)
                {
                    horseManager.ActiveManeHairColors = speciesData.HorseManeHairColors;
                    horseManager.ActiveTailHairColors = speciesData.HorseTailHairColors;
                    horseManager.ActiveHoofHairColors = speciesData.HorseHoofHairColors;
                    horseManager.GeneticManeKey = speciesData.HorseGeneticManeKey;
                    horseManager.GeneticTailKey = speciesData.HorseGeneticTailKey;
                    horseManager.GeneticHoofKey = speciesData.HorseGeneticHoofKey;
                    horseManager.ActiveUnicornBeardHairColors = speciesData.UnicornBeardHairColors;
                }
            }
        }

        /// <summary>
        /// Turns the builder into a description; MakePet disposes the builder. It then adds the
        /// occult type, traits and skills, names the baby and links genealogy. Returns null if
        /// MakePet fails.
        /// </summary>
        private static SimDescription CreateAndModifyBabyPetSimDescription(SimBuilder builder, SimDescription dad, SimDescription mom, Random pregoRandom,
            bool updateGenealogy, SetName setNameType, SpeciesSpecificData speciesData, int offspringIndex, OccultTypes occultToAdd, WorldName homeWorld)
        {
            SimDescription babyPet = MakePet(builder, builder.Age, builder.Gender, builder.Species, speciesData, homeWorld);
            if (babyPet == null)
                return null;

            if (occultToAdd != OccultTypes.None)
                babyPet.OccultManager.AddOccultType(occultToAdd, false, false, false);

            AssignTraits(babyPet, dad, mom, pregoRandom);
            AssignSkills(babyPet, dad, mom, pregoRandom);

            CASAgeGenderFlags species = babyPet.Species;
            // Mom supplies the last name, or dad when mom is null. The naming modes need at least
            // one of them.
            SimDescription parent = mom;
            if (parent == null)
                parent = dad;

            bool isFemale = babyPet.IsFemale;
            // The random name is drawn up front. It is the default in the foal dialog and the
            // final first name in non-interactive mode.
            string randomName = SimUtils.GetRandomPetName(!isFemale, species, true);

            if (setNameType == SetName.SetNameInteractive)
            {
                if (species == CASAgeGenderFlags.Horse)
                {
                    string numberNamingDialogTitle = LocalizeGeneticsPetGenderString("NameNewFoalTitle", parent, babyPet);
                    string numberNamingDialogDesc = LocalizeGeneticsPetGenderString("NameNewFoalDesc", parent, babyPet);
                    babyPet.FirstName = string.Empty;
                    // The dialog repeats until a non-empty name is entered, so the foal always
                    // leaves with a first name.
                    while (string.IsNullOrEmpty(babyPet.FirstName))
                        babyPet.FirstName = StringInputDialog.Show(numberNamingDialogTitle, numberNamingDialogDesc, randomName, CASBasics.GetMaxNameLength(), StringInputDialog.Validation.OnlyNonEmptyNames);
                }
                else
                {
                    string specificOffspringName = "PuppyNumber";
                    if (species == CASAgeGenderFlags.Cat)
                        specificOffspringName = "KittenNumber";
                    // Cats and dogs get a numbered placeholder such as kitten 1 from
                    // offspringIndex + 1, and are flagged as not yet named.
                    babyPet.FirstName = LocalizeGeneticsPetString(isFemale, specificOffspringName, offspringIndex + 1);
                    babyPet.PetManager.HasBeenNamed = false;
                }
                babyPet.LastName = parent.LastName;
            }
            else if (setNameType == SetName.SetNameNonInteractive)
            {
                babyPet.LastName = parent.LastName;
                babyPet.FirstName = randomName;
            }

            // Adds the baby as a child of each non-null parent.
            if (updateGenealogy)
            {
                if (dad != null)
                    dad.Genealogy.AddChild(babyPet.Genealogy);
                if (mom != null)
                    mom.Genealogy.AddChild(babyPet.Genealogy);
            }

            return babyPet;
        }

        /// <summary>
        /// Makes a sibling from the same egg by copying the egg lead's eyes, base pelt, body and
        /// curl blends, pelt layers and species parts, with small random mutations. Horses return
        /// null. The baby takes the egg lead's age and home world, gets no occult type and no horse
        /// data, and uses the given gender.
        /// </summary>
        public static SimDescription MakeSameEggDescendant(SimDescription eggLead, SimDescription dad, SimDescription mom, CASAgeGenderFlags gender,
            Random pregoRandom, bool updateGenealogy, SetName setNameType, int offspringIndex)
        {
            // Horse must occult type must be the same as the target Sim.
            if (eggLead.IsHorse)
                return null;

            SimBuilder builder = new SimBuilder();
            builder.Age = eggLead.Age;
            builder.Gender = gender;
            builder.Species = eggLead.Species;
            builder.TextureSize = 1024;
            builder.UseCompression = true;

            CloneEyeColor(builder, eggLead, pregoRandom);
            CloneBasePeltLayer(builder, eggLead);

            Dictionary<ResourceKey, float> bodyBlends = CloneBlendShape(builder, eggLead, ResourceTypes.FacialBlend);
            if (bodyBlends != null)
            {
                foreach (KeyValuePair<ResourceKey, float> pair in bodyBlends)
                    builder.SetFacialBlend(pair.Key, pair.Value);
            }
            // Curl blends go through SetFacialBlend without the length normalization used when fur
            // shape is inherited.
            Dictionary<ResourceKey, float> curlBlends = CloneBlendShape(builder, eggLead, ResourceTypes.CurlShape);
            if (curlBlends != null)
            {
                foreach (KeyValuePair<ResourceKey, float> pair in curlBlends)
                    builder.SetFacialBlend(pair.Key, pair.Value);
            }

            ClonePeltLayers(builder, eggLead, pregoRandom);
            CloneSpeciesSpecificParts(builder, eggLead, pregoRandom);

            SimDescription simDesc = CreateAndModifyBabyPetSimDescription(builder, dad, mom, pregoRandom, updateGenealogy, setNameType, null, offspringIndex,
                OccultTypes.None, eggLead.HomeWorld);

            return simDesc;
        }

        #region Private Members

        /// <summary>
        /// Relative weights for the four blend-shape outcomes, in BlendshapeOutcomes order. Only
        /// the ratios matter.
        /// </summary>
        [Tunable]
        [TunableComment("Body Shape blending (Outcome 1) The Egg's blend is a random distance between the those of the parents. This is a weighted chance.")]
        private static float kBodyShapeRandomDistanceBetweenParentsChance = 10;
        [Tunable]
        [TunableComment("Body Shape blending (Outcome 2)  The Egg's blend is exactly one of the parents' blends. This is a weighted chance.")]
        private static float kBodyShapeExactlyOneOfParentsChance = 10;
        [Tunable]
        [TunableComment("Body Shape blending (Outcome 3)  The Egg's blend is a random distance between the those of the grandparents. This is a weighted chance.")]
        private static float kBodyShapeRandomDistanceBetweenGrandparentsChance = 10;
        [Tunable]
        [TunableComment("Body Shape blending (Outcome 4) The Egg's blend is exactly one of the grandparents' blends. This is a weighted chance.")]
        private static float kBodyShapeExactlyOneOfGrandparentsChance = 10;

        [Tunable]
        [TunableComment("Dog Ear Shape Inheritance. Range: 0.0 - 1.0. If the babypet has grandparents, this is the chance the babypet will inherit the ear shape of one of the grandparents")]
        private static float kDogEarInheritFromGrandparentsChance = .1f;

        [Tunable]
        [TunableComment("Pet Tail Inheritance. Range: 0.0 - 1.0. If the babypet has grandparents, this is the chance the babypet will inherit their tail from one of the grandparents")]
        private static float kTailInheritFromGrandparentsChance = .1f;

        [Tunable]
        [TunableComment("Pet Nose Color Inheritance. Range: 0.0 - 1.0. If the baby cat or dog has grandparents, this is the chance the babypet will inherit their nose color from one of the grandparents")]
        private static float kNoseColorInheritFromGrandparentsChance = .1f;

        [Tunable]
        [TunableComment("Horse Hair Color Inheritance. [Mane, Tail, Hoof]. Range: 0.0 - 1.0. If the foal has grandparents, this is the chance the foal will inherit the specified part's color from one of the grandparents")]
        private static float[] kHorseHairColorInheritFromGrandparentsChance = { .1f, .1f, .1f };

        [Tunable]
        [TunableComment("Horse Hairstyle Inheritance. [Mane, Tail, Hoof]. Range: 0.0 - 1.0. If the foal has grandparents, this is the chance the foal will inherit their specified part's hairstyle from one of the grandparents")]
        private static float[] kHorseHairstyleInheritFromGrandparentsChance = { .1f, .1f, .1f };

        [Tunable]
        [TunableComment("Unicorn beard Color Inheritance. Range: 0.0 - 1.0. If the foal has grandparents, this is the chance the foal will inherit their specified part's color from one of the grandparents")]
        private static float kUnicornBeardColorInheritFromGrandparentsChance = .1f;

        [Tunable]
        [TunableComment("Unicorn Horn inheritance. Range: 0.0 - 1.0. If the pet has grandparents, this is the chance the foal will inherit the horn part's hairstyle from one of the grandparents")]
        private static float kUnicornHornStyleInheritFromGrandparentsChance = .1f;

        [Tunable]
        [TunableComment("Base Pelt layer inheritance. Range: 0.0 - 1.0. If the pet has grandparents, this is the chance a base pelt layer from a grandparent is inherited. Otherwise we inherit from parents.")]
        private static float kBasePeltLayerInheritFromGrandparentsChance = .1f;

        [Tunable]
        [TunableComment("Fur Curliness inheritance. Range: 0.0 - 1.0. If the pet has grandparents, this is the chance the fur curliness is inherited from a grandparent. Otherwise we inherit from parents.")]
        private static float kFurCurlinessInheritFromGrandparentsChance = .1f;

        /// <summary>
        /// Layout read by GetFurCurlinessValueWithRandomVariance: [min add, max add, min total, max
        /// total].
        /// </summary>
        [Tunable]
        [TunableComment(
            "Fur Curliness inheritance. [Range: -1.0 - 0.0. Min addition to number of curls. Should be negative, Range: 0.0 - 1.0. Max addition to number of curls. Should be positive, Min total num curls can be, max total num curls can be]. For random variance of number of curls, we pick a random number between min and max and add that to num curls.")]
        private static float[] kFurCurlinessNumCurlsRandomVariance = { -.1f, .1f, .1f, 1.0f };

        [Tunable]
        [TunableComment(
            "Fur Curliness inheritance. [Range: -1.0 - 0.0. Min addition to curl radius. Should be negative, Range: 0.0 - 1.0. Max addition to curl radius. Should be positive, min total curl radius can be, max total curl radius can be]. For random variance of curl radius, we pick a random number between min and max and add that to curl radius.")]
        private static float[] kFurCurlinessCurlRadiusRandomVariance = { -.1f, .1f, .1f, 1.0f };

        [Tunable]
        [TunableComment("Pelt layer inheritance. Range: 0.0 - 1.0. This is the chance a pelt layer from a parent is inherited")]
        private static float kPeltLayerInheritFromParentsChance = .8f;
        [Tunable]
        [TunableComment("Pelt layer inheritance. Range: 0.0 - 1.0. This is the chance a pelt layer from a grandparent is inherited")]
        private static float kPeltLayerInheritFromGrandparentsChance = .1f;

        [Tunable]
        [TunableComment("Pelt Region conflict. Range: 0.0 - 1.0. If we inherit 2 pelt regions that conflict, this is the chance one of them is tossed immediately. If the layer isn't tossed immediately, then we merge aspects of each layer")]
        private static float kPeltRegionConflictTossChance = .7f;

        /// <summary>
        /// [color, opacity] chances, each rolled separately in MergePeltRegions. With 0.5 each, a
        /// merge changes nothing 25% of the time.
        /// </summary>
        [Tunable]
        [TunableComment("Pelt Region conflict merging. Range for each: 0.0 - 1.0. [chance we merge color, chance we merge opacity]. If we inherit 2 pelt layers that conflict and we decide set the color and opacity of one of the regions to the settings of the other.")]
        private static float[] kPeltRegionConflictMergeColorOpacity = { .5f, .5f };

        [Tunable]
        [TunableComment("Pelt layer color. Range: 0.0 - 1.0. Chance the color of a marking layer or pelt layer mutates to a random CAP Preset.")]
        private static float kPeltLayerColorMutateToRandomCAPPresetChance = .1f;
        /// <summary>
        /// Layout: [opacity threshold, chance to mutate, new minimum, new maximum]. Forced mutation
        /// replaces the maximum with 1.
        /// </summary>
        [Tunable]
        [TunableComment("Pelt layer opacity. [Range: 0.0 - 1.0. opacity only mutates if it's below this threshold, Range: 0.0 - 1.0. if below threshold chance opacity mutates, mutate range min, mutate range max]")]
        private static float[] kPeltLayerOpacityMutation = { .8f, .2f, .2f, .8f};

        /// <summary>
        /// Layout: [chance, min add, max add]. The result wraps into [-180, 180].
        /// </summary>
        [Tunable]
        [TunableComment("Marking layer rotation. [Range: 0.0 - 1.0. chance rotation mutates, rotation mutate addition min (should be neg), rotation mutate addition max]. Note min rotation overall = -180, max rotation overall = 180")]
        private static float[] kMarkingLayerRotationMutation = { .2f, -80f, 80f };
        [Tunable]
        [TunableComment("Marking layer scale. [Range: 0.0 - 1.0. chance scale mutates, scale mutate addition min (should be neg), scale mutate addition max, min scale overall (because otherwise we might have a scale of 0), max scale overall]. This field will be applied to both scaleX and scaleY. min scale = 0")]
        private static float[] kMarkingLayerScaleMutation = { .2f, -.1f, .1f, .1f, 5f };
        [Tunable]
        [TunableComment("Marking layer translation. [Range: 0.0 - 1.0. chance translation mutates, translation mutate addition min (should be neg), translation mutate addition max, translation overall min, translation overall max]. This field will be applied to both translationX and translationY.")]
        private static float[] kMarkingLayerTranslationMutation = { .2f, -.5f, .5f, -5f, 5f };

        [Tunable]
        [TunableComment("Marking layer type. Range: 0.0 - 1.0. Chance marking layer type mutates to a new marking layer type.")]
        private static float kMarkingLayerTypeMutationChance = .05f;
        [Tunable]
        [TunableComment("Marking layer add new. Range: 0.0 - 1.0. Chance after all the inherited layers have been calculated, we'll add a new marking layer.")]
        private static float kMarkingLayerAddNewChance = .02f;

        [Tunable]
        [TunableComment("Pet Eye Color inheritance. Range: 0.0 - 1.0. This is the chance the baby pet's eye color will mutate to the default eyecolor.")]
        private static float kEyeColorMutateToDefaultPresetChance = .05f;
        [Tunable]
        [TunableComment("Pet Eye Color inheritance. Range: 0.0 - 1.0. This is the chance the baby pet will get 2 eyes that have split colors.")]
        private static float kEyeColorInheritSplitColorChance = .2f;
        [Tunable]
        [TunableComment("Pet Eye Color inheritance. Range: 0.0 - 1.0. Whenever we need to choose a color, this is the chance we choose that eye color from a grandparent.")]
        private static float kEyeColorInheritFromGrandparentsChance = .1f;

        [Tunable]
        [TunableComment("Range: 0.0 - 1.0. For offspring that derive from the same egg, this is the chance for each of the offspring's marking layers that the layer will mutate to a random type of marking")]
        private static float kSameEggMutateEachMarkingLayerChance = .01f;
        [Tunable]
        [TunableComment("Range: 0.0 - 1.0. For offspring that derive from the same egg,, this is the chance that the offspring's eyes will mutate to a random CAP preset color")]
        private static float kSameEggMutateEyeColorToCAPPresetChance = .1f;


        /// <summary>
        /// Number of successful trait picks, limited by AssignTraits' ten attempts.
        /// </summary>
        [Tunable]
        [TunableComment("Number of traits we assign to each offspring on birth")]
        private static int kNumTraitsToAssign = 2;
        [Tunable]
        [TunableComment("Chance we choose to inherit traits from parents. This is weighted chance with all the other inheritTrait tunables.")]
        private static float kInheritTraitsFromParentChance = 60;
        [Tunable]
        [TunableComment("Chance we choose to inherit traits from grandparents. This is weighted chance with all the other inheritTrait tunables.")]
        private static float kInheritTraitsFromGrandparentsChance = 30;
        /// <summary>
        /// This weight is the only one left when the pet has no parent or grandparent traits to
        /// draw from.
        /// </summary>
        [Tunable]
        [TunableComment("NonZERO!!! Chance we choose to randomly select a trait from all possible pet traits. This is weighted chance with all the other inheritTrait tunables.")]
        private static float kInheritTraitRandomChance = 10;

        [Tunable]
        [TunableComment("Range: 0.0 - 1.0. For each skill a parent has, this is the chance the pet baby inherits it.")]
        private static float kInheritSkillFromParentChance = .6f;
        [Tunable]
        [TunableComment("Range: 0.0 - 1.0. For each skill a grandparent has, this is the chance the pet baby inherits it.")]
        private static float kInheritSkillFromGrandparentChance = .2f;
        /// <summary>
        /// [below, above] offsets. The +1 in AddSkillToBabyPet makes the upper offset inclusive.
        /// </summary>
        [Tunable]
        [TunableComment("When baby pet inherits a skill, the skill level is set to random between [ancestor skill level - first val, ancestor skill level + second val).")]
        private static int[] kInheritSkillAncestorSkillLeveloffsets = { 4, 0 };

        [Tunable]
        [TunableComment("Range: 0.0 - 1.0. For dog trick inheritance, this is the chance the pet baby inherits a parent's trick.")]
        private static float kInheritTrickFromParentChance = .5f;
        [Tunable]
        [TunableComment("Range: 0.0 - 1.0. For dog trick inheritance, this is the chance the pet baby inherits a grandparent's trick.")]
        private static float kInheritTrickFromGrandparentChance = .25f;

        /// <summary>
        /// The order must match the outcomeChances array in CalculateBlendShapeInheritanceOutcome.
        /// </summary>
        private enum BlendshapeOutcomes
        {
            RandomDistanceBetweenParents,
            ExactlyOneOfParents,
            DistanceBetweenGrandparents,
            ExactlyOneOfGrandparents
        }

        /// <summary>
        /// Tails are recognized only by these names. An unlisted tail yields no tail on the
        /// offspring.
        /// </summary>
        private static readonly string[] kDogTailPartNames = { "Tail", "TailCurl", "TailShort" };
        private static readonly string[] kCatTailPartNames = { "Tail", "TailStub" };

        /// <summary>
        /// Carries horse hair colors and genetic keys from random generation or inheritance to the
        /// HorseManager. Null arrays and invalid keys mean no data was found.
        /// </summary>
        [Persistable]
        public class SpeciesSpecificData
        {
            public Color[] HorseManeHairColors = null;
            public ResourceKey HorseGeneticManeKey = ResourceKey.kInvalidResourceKey;

            public Color[] HorseTailHairColors = null;
            public ResourceKey HorseGeneticTailKey = ResourceKey.kInvalidResourceKey;

            public Color[] HorseHoofHairColors = null;
            public ResourceKey HorseGeneticHoofKey = ResourceKey.kInvalidResourceKey;
            /// <summary>
            /// Set only when the hoof color source has a valid genetic hoof key.
            /// </summary>
            public bool HasValidHoofHairColorSource = false;

            public Color[] UnicornBeardHairColors = null;
        }

        private enum PeltRegionConflictResolution
        {
            ThrowAway,
            KeepCurrentSource,
            MergeColorOpacity
        }

        /// <summary>
        /// Keeps two indexes over the same PeltLayer objects. mPeltRegions maps each region to the
        /// ancestor that claimed it, and mAllPeltLayerSources maps each ancestor to all of its kept
        /// layers, markings included. Output is built from the source index, so edits made through
        /// the region index show up in it.
        /// </summary>
        [Persistable]
        private class PeltLayerSortHelper
        {
            [Persistable]
            private class PeltLayersAndSource
            {
                public ulong Source;
                /// <summary>
                /// The same PeltLayer instance can sit in a region list and a source list at once.
                /// </summary>
                public List<PeltLayer> Layers;

                private PeltLayersAndSource()
                {

                }

                public PeltLayersAndSource(ulong source)
                {
                    Source = source;
                    Layers = new List<PeltLayer>();
                }
            }

            [Persistable]
            private class PeltLayer : IComparable<PeltLayer>
            {
                public ResourceKey BaseResourceKey;
                public int LayerIndex;
                public string PresetString;

                private PeltLayer()
                {

                }

                public PeltLayer(CASPartPreset casPartPreset)
                {
                    CASPart part = casPartPreset.mPart;
                    // Splits the part key into a base key and its layer index, so the layer can be
                    // re-keyed at a new index later.
                    LayerIndex = (int)OutfitUtils.LayerFromResourceKey(part.Key);
                    BaseResourceKey = OutfitUtils.BaseKeyFromResourceKey(part.Key);
                    PresetString = casPartPreset.mPresetString;
                }

                /// <summary>
                /// Sorts by the layer index the part had on its ancestor, preserving each
                /// ancestor's stacking order.
                /// </summary>
                public int CompareTo(PeltLayer layer)
                {
                    return LayerIndex.CompareTo(layer.LayerIndex);
                }
            }

            Dictionary<eCASPeltLayerRegionFlags, PeltLayersAndSource> mPeltRegions = new Dictionary<eCASPeltLayerRegionFlags, PeltLayersAndSource>();
            Dictionary<ulong, PeltLayersAndSource> mAllPeltLayerSources = new Dictionary<ulong, PeltLayersAndSource>();

            /// <summary>
            /// The region entry records the first source that adds to it. Each layer goes into both
            /// the region's list and its source's list.
            /// </summary>
            public void AddPeltRegion(eCASPeltLayerRegionFlags peltRegion, ulong sourceDescriptionId,
                CASPartPreset peltRegionPart)
            {
                PeltLayer peltLayer = new PeltLayer(peltRegionPart);

                PeltLayersAndSource peltLayersAndSourceSelected;
                if (!mPeltRegions.TryGetValue(peltRegion, out peltLayersAndSourceSelected))
                {
                    peltLayersAndSourceSelected = new PeltLayersAndSource(sourceDescriptionId);
                    mPeltRegions.Add(peltRegion, peltLayersAndSourceSelected);
                }

                PeltLayersAndSource sourceLayerSelected;
                if (!mAllPeltLayerSources.TryGetValue(sourceDescriptionId, out sourceLayerSelected))
                {
                    sourceLayerSelected = new PeltLayersAndSource(sourceDescriptionId);
                    mAllPeltLayerSources.Add(sourceDescriptionId, sourceLayerSelected);
                }

                peltLayersAndSourceSelected.Layers.Add(peltLayer);
                sourceLayerSelected.Layers.Add(peltLayer); 
            }

            /// <summary>
            /// Takes the region's layers out of the recorded source's list by reference, then drops
            /// the region entry. The source keeps its other layers.
            /// </summary>
            public void RemovePeltRegions(eCASPeltLayerRegionFlags peltRegion)
            {
                PeltLayersAndSource peltLayersAndSource;
                if (mPeltRegions.TryGetValue(peltRegion, out peltLayersAndSource))
                {
                    ulong sourceKey = peltLayersAndSource.Source;
                    PeltLayersAndSource sources;
                    if (mAllPeltLayerSources.TryGetValue(sourceKey, out sources))
                    {
                        foreach (PeltLayer layer in peltLayersAndSource.Layers)
                        {
                            sources.Layers.Remove(layer);
                        }
                    }
                    mPeltRegions.Remove(peltRegion);
                }
            }

            /// <summary>
            /// Rolls color and opacity separately. If either hits, it copies from useForMerging
            /// onto one random layer already in the region. The new preset is written to that
            /// shared layer object, so it reaches the output.
            /// </summary>
            public void MergePeltRegions(eCASPeltLayerRegionFlags peltRegion, CASPartPreset useForMerging, Random rnd)
            {
                bool mergeColor = rnd.NextDouble() < kPeltRegionConflictMergeColorOpacity[0];
                bool mergeOpacity = rnd.NextDouble() < kPeltRegionConflictMergeColorOpacity[1];

                if (mergeColor || mergeOpacity)
                {
                    PeltLayersAndSource peltRegionsList;
                    if (mPeltRegions.TryGetValue(peltRegion, out peltRegionsList))
                    {
                        List<PeltLayer> layerList = peltRegionsList.Layers;
                        PeltLayer randomPeltLayer = layerList[rnd.Next(layerList.Count)];
                        KeyValuePair<string, Dictionary<string, Complate>> pairEntry = OutfitUtils.GetPresetEntryFromPresetString(GetPresetStringSafe(randomPeltLayer.BaseResourceKey, ref randomPeltLayer.PresetString));

                        Complate peltRegionComplate = pairEntry.Value[kPeltRegionComplateName];

                        ResourceKey peltLayerKey = useForMerging.mPart.Key;
                        ResourceKey baseLayerKey = OutfitUtils.BaseKeyFromResourceKey(peltLayerKey);
                        KeyValuePair<string, Dictionary<string, Complate>> mergerPairEntry = OutfitUtils.GetPresetEntryFromPresetString(GetPresetStringSafe(baseLayerKey, ref useForMerging.mPresetString));
                        Complate mergerComplate = mergerPairEntry.Value[kPeltRegionComplateName];

                        if (mergeColor)
                        {
                            CopyComplateColors(peltRegionComplate, mergerComplate);
                        }

                        if (mergeOpacity)
                        {
                            peltRegionComplate.FindVariable(kOpacityVariableName).Value = mergerComplate.FindVariable(kOpacityVariableName).Value;
                        }
                        peltRegionComplate.Process();

                        randomPeltLayer.PresetString = OutfitUtils.GetPresetStringFromPresetEntry(pairEntry);
                    }
                }
            }

            /// <summary>
            /// Markings are indexed by source only, so they never take part in region conflicts.
            /// </summary>
            public void AddMarkingLayer(ulong sourceDescriptionId, CASPartPreset markingLayer)
            {
                PeltLayer peltLayer = new PeltLayer(markingLayer);

                PeltLayersAndSource sourceLayerSelected;
                if (!mAllPeltLayerSources.TryGetValue(sourceDescriptionId, out sourceLayerSelected))
                {
                    sourceLayerSelected = new PeltLayersAndSource(sourceDescriptionId);
                    mAllPeltLayerSources.Add(sourceDescriptionId, sourceLayerSelected);
                }
                sourceLayerSelected.Layers.Add(peltLayer);
            }

            public bool HasPeltRegionFromAnyAncestor(eCASPeltLayerRegionFlags peltRegion)
            {
                return mPeltRegions.ContainsKey(peltRegion);
            }

            /// <summary>
            /// Sorts each source's layers and numbers them from 1 across sources in dictionary
            /// enumeration order. For example, source A with layers 3 and 1 and source B with layer
            /// 2 get 1, 2 and 3, and maxLayerIndex is 3. The counter advances even when a rebuilt
            /// key is invalid.
            /// </summary>
            public List<CASPartPreset> GetAllPeltLayers(out uint maxLayerIndex)
            {
                List<CASPartPreset> layers = new List<CASPartPreset>();

                uint layerIndex = 0;
                foreach (PeltLayersAndSource sourceLayers in mAllPeltLayerSources.Values)
                {
                    sourceLayers.Layers.Sort();
                    foreach (PeltLayer peltLayer in sourceLayers.Layers)
                    {
                        ResourceKey key = OutfitUtils.ResourceKeyFromBaseKeyAndLayer(peltLayer.BaseResourceKey, ++layerIndex);
                        if (key != ResourceKey.kInvalidResourceKey)
                        {
                            CASPart cloneLayer = new CASPart(key);
                            CASPartPreset clonedLayerWithPreset = new CASPartPreset(cloneLayer, peltLayer.PresetString);
                            layers.Add(clonedLayerWithPreset);
                        }
                    }
                }

                maxLayerIndex = layerIndex;
                return layers;
            }
        }

        /// <summary>
        /// DoNotSetName leaves the baby's names untouched. The other two values decide whether a
        /// dialog or numbered placeholder is used, or a random name.
        /// </summary>
        public enum SetName
        {
            DoNotSetName,
            SetNameInteractive,
            SetNameNonInteractive
        }
        #endregion
    }
}
