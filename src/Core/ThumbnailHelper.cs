/*
 * Prepares scenes for the engine's thumbnail renderer. ThumbnailManager raises two events, and
 * InitGlobalHooks subscribes a handler to each. When the manager asks for an object to be
 * prepared, the handler dispatches on the prepare type: it sets up a lot view or one of several
 * kinds of sim picture (household portrait, greeting card, event photo, sculpture, single Sim or
 * CAS item). Most sim paths follow the same flow: a Hashtable maps each SimDescription to a
 * PoseInfo, each model is built on a pooled SimBuilder from sBuilders, and ThumbnailManager then
 * receives model, rig, pose, displacement, rotation, namespace, occult state and builder handle in
 * that order. The builder pool, the sculpture tables and the atlas-caching list are static state
 * shared by every call. A second handler requests thumbnails ahead of time for selected content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Entertainment;

namespace Sims3.Gameplay.Core
{
    /// <summary>
    /// Every member is static, so the class holds no per-instance state; the manager events are
    /// wired through InitGlobalHooks.
    /// </summary>
    public class ThumbnailHelper
    {
        #region Constants

        /// <summary>
        /// Negative sentinel pose indexes that SelectSimPose recognises, chosen by the setup
        /// methods instead of a mood or trait index. kFacialBlendIndex gives pets the neutral face
        /// pose. For humans it keeps the default branch from falling back to a random pose when the
        /// body type is None.
        /// </summary>
        private const int kFacialBlendIndex = -2;
        /// <summary>
        /// Used for lip and mouth compound blends and for single facial blend keys; for pets it
        /// maps to the pose_neutral_x body pose, for humans it lands in the body-type branch.
        /// </summary>
        private const int kFurBlendIndex = -3;
        /// <summary>
        /// Requested for CAS-builder previews, pet breed pregeneration and most separate-builder
        /// parts; pets map it to pose_neutral_x. In ThumbnailManager_OnPrepareObject, indexes above
        /// it (outside 256–768) collapse to -1, while this value and lower ones pass through
        /// unchanged.
        /// </summary>
        private const int kStandingPoseIndex = -4;
        /// <summary>
        /// In both branches of SelectSimPose this has the same effect as passing useFixedPose: a
        /// neutral fixed pose. Chest pelt parts request it.
        /// </summary>
        private const int kFixedPoseIndex = -5;
        /// <summary>
        /// Passed as the second argument to every SimBuilder.BuildModel call in this class.
        /// </summary>
        private const uint kSimModelBuilderMaxIterationCount = 200u;
        /// <summary>
        /// CreatePoseString inserts kGreetingCardPoseString directly after the first
        /// kPoseStringDelim of a pose name to get the greeting-card variant.
        /// </summary>
        private const string kPoseStringDelim = "_";
        private const string kGreetingCardPoseString = "FGC_";

        #endregion

        #region Enums

        /// <summary>
        /// Bit layout of the flags given to ThumbnailManager_OnStartPregeneration. Bits 0–3 choose
        /// the kind of content (kPregenAll is 15, all four), and bits from kDataMaskOffset upward
        /// choose product sets. kDataBaseGame and kProductId1 are both 0x10, so the base game is
        /// the first product bit. kProductId10 is 1 &lt;&lt; 13, that is 0x2000.
        /// </summary>
        private enum PregenTypes : int
        {
            // the 1st 4 bits are type bits.
            kPregenObjects          = 0x00000001,
            kPregenFloors           = 0x00000002,
            kPregenWalls            = 0x00000004,
            kPregenCAS              = 0x00000008,
            kPregenAll              = kPregenObjects + kPregenFloors + kPregenWalls + kPregenCAS,

            kDataMaskOffset         = 4,

            // the bits from kDataMaskOffset up map game bits/thumbnail sets to pregenerate
            // These constants map to the game_type bit in the thumbnail set key resources
            kDataBaseGame           = 0x00000010,
            kProductId1             = 1 << kDataMaskOffset,
            kProductId2             = 1 << (kDataMaskOffset + 1),
            kProductId3             = 1 << (kDataMaskOffset + 2),
            kProductId4             = 1 << (kDataMaskOffset + 3),
            kProductId5             = 1 << (kDataMaskOffset + 4),
            kProductId6             = 1 << (kDataMaskOffset + 5),
            kProductId7             = 1 << (kDataMaskOffset + 6),
            kProductId8             = 1 << (kDataMaskOffset + 7),
            kProductId9             = 1 << (kDataMaskOffset + 8),
            kProductId10            = 1 << (kDataMaskOffset + 9),
            kProductId11            = 1 << (kDataMaskOffset + 10),
            kProductId12            = 1 << (kDataMaskOffset + 11),
            kProductId13            = 1 << (kDataMaskOffset + 12),
            kProductId14            = 1 << (kDataMaskOffset + 13),
            kProductId15            = 1 << (kDataMaskOffset + 14),
            kProductId16            = 1 << (kDataMaskOffset + 15),
            kProductId17            = 1 << (kDataMaskOffset + 16),
            kProductId18            = 1 << (kDataMaskOffset + 17),
            kProductId19            = 1 << (kDataMaskOffset + 18),
            kProductId20            = 1 << (kDataMaskOffset + 19),
            kProductId21            = 1 << (kDataMaskOffset + 20),
        };

        /// <summary>
        /// Encoding for ThumbnailManager.AddOccultState: the low 16 bits carry a subtype and the
        /// high bits flag the occult kind. For ghosts the subtype is the death style, or the
        /// ghostIndex in SetupForSimThumbnailUsingSimBuilder. A ghost with death style 5 is sent as
        /// 0x00010005.
        /// </summary>
        private enum OccultThumbnail : int
        {
            kSubtypeMask = 0x0000ffff,
            kGhost = 0x00010000,
            kVampire = 0x00020000,
            kAlien = 0x00040000,
            kGenie = 0x00080000,
            kWerewolf = 0x00100000
        }

        /// <summary>
        /// kGreetingCard changes the household layout: pose names get the greeting-card infix,
        /// upperSlot starts at 7, slot stepping becomes plain plus or minus one, and a lone
        /// grown-up always takes slot 1.
        /// </summary>
        private enum ThumbnailType : int
        {
            kHousehold,
            kGreetingCard
        };

        #endregion

        #region Fields

        /// <summary>
        /// Pool of SimBuilders reused across thumbnails. Entry n builds the n-th sim of a group and
        /// is Clear()ed before each reuse. Entries are appended on demand and never removed here,
        /// so the pool grows to the largest group seen. The 10 is only an initial capacity.
        /// </summary>
        private static ArrayList sBuilders = new ArrayList(10);

        /* cache of special poses used to make sculpture thumbnails */
        private static Hashtable sSculpturePoses = new Hashtable();

        /* cache of special uniforms used to make sculpture thumbnails */
        private static Hashtable sSculptureUniforms = new Hashtable();

        #region Sim Displacements

        /* Slots for household (used to order sims from left to right, front to back */
        /* 4 5 6 7
         * 0 1 2 3
         *       x
         */
        [Tunable, TunableComment("Pose displacement for household slot 1")]
        static Vector2 Slot1Displacement = new Vector2(-1.2f, 0f);
        /// <summary>
        /// Slot x offsets step by 0.6 across a row (-1.2, -0.6, 0, 0.6). Slots 1–4 (indexes 0–3)
        /// sit at y 0 and slots 5–8 (indexes 4–7) at y 0.75. The y value is later sent as the depth
        /// axis.
        /// </summary>
        [Tunable, TunableComment("Pose displacement for household slot 2")]
        static Vector2 Slot2Displacement = new Vector2(-0.6f, 0f);
        [Tunable, TunableComment("Pose displacement for household slot 3")]
        static Vector2 Slot3Displacement = new Vector2(0f, 0f);
        [Tunable, TunableComment("Pose displacement for household slot 4")]
        static Vector2 Slot4Displacement = new Vector2(0.6f, 0f);
        [Tunable, TunableComment("Pose displacement for household slot 5")]
        static Vector2 Slot5Displacement = new Vector2(-1.2f, 0.75f);
        [Tunable, TunableComment("Pose displacement for household slot 6")]
        static Vector2 Slot6Displacement = new Vector2(-0.6f, 0.75f);
        [Tunable, TunableComment("Pose displacement for household slot 7")]
        static Vector2 Slot7Displacement = new Vector2(0f, 0.75f);
        [Tunable, TunableComment("Pose displacement for household slot 8")]
        static Vector2 Slot8Displacement = new Vector2(0.6f, 0.75f);

        /* Displacements / rotation for couple interactions */
        [Tunable, TunableComment("Y-axis Rotation of poses for 1st sim in a pose interaction")]
        static float kRotationA = 0.0f;
        /// <summary>
        /// kRotationB is pi radians, half a turn relative to the first sim of a paired pose.
        /// kDisplacementB then moves the second sim 0.7 along the depth axis.
        /// </summary>
        [Tunable, TunableComment("Y-axis Rotation of poses for 2nd sim in a pose interaction")]
        static float kRotationB = (float)Math.PI;
        [Tunable, TunableComment("Displacement of poses for 1st sim in a pose interaction")]
        static Vector2 kDisplacementA = Vector2.Zero;
        [Tunable, TunableComment("Displacement of poses for 2nd sim in a pose interaction")]
        static Vector2 kDisplacementB = new Vector2(0f, 0.7f);

        /// <summary>
        /// Indexed by household slot 0–7, matching the slot lists in
        /// GetSimPosesForCASHouseholdThumbnail. Static field initializers run in textual order, so
        /// this array has to follow the Slot*Displacement fields it reads.
        /// </summary>
        static Vector2[] SlotDisplacements = { Slot1Displacement, 
                                               Slot2Displacement, 
                                               Slot3Displacement, 
                                               Slot4Displacement, 
                                               Slot5Displacement, 
                                               Slot6Displacement, 
                                               Slot7Displacement, 
                                               Slot8Displacement
                                             };

        #endregion

        #endregion

        #region Data types

        /// <summary>
        /// Pose request for one sim. It holds a clip name with the product that owns it, a
        /// ground-plane offset (x, and y used as depth), a rotation about the vertical axis, and a
        /// namespace number. In the household tables, the sims of one combined pose (a couple, or a
        /// parent holding a baby) are given the same namespace value.
        /// </summary>
        public struct PoseInfo
        {
            public string mPose;
            public ProductVersion mProductVersion;
            public Vector2 mDisplacement;
            public float mRotation;
            public uint mNameSpace;

            /// <summary>
            /// Shorthand for a base-game pose.
            /// </summary>
            public PoseInfo(string pose, Vector2 displacement, float rotation, uint nameSpace)
                : this(pose, ProductVersion.BaseGame, displacement, rotation, nameSpace)
            {
            }

            public PoseInfo(string pose, ProductVersion productVersion, Vector2 displacement, float rotation, uint nameSpace)
            {
                mPose = pose;
                mProductVersion = productVersion;
                mDisplacement = displacement;
                mRotation = rotation;
                mNameSpace = nameSpace;
            }
        }

        /// <summary>
        /// Outfit data for a sculpture. PrepareSculptureSimForThumbnail builds mOutfitKey into the
        /// sim. When mUniformName is set and that uniform can be generated for mProductVersion, it
        /// is applied on top.
        /// </summary>
        public class UniformInfo
        {
            public ResourceKey mOutfitKey;
            public string mUniformName;
            public ProductVersion mProductVersion;

            public UniformInfo(ResourceKey key, string uniformName, ProductVersion productVersion)
            {
                mOutfitKey = key;
                mUniformName = uniformName;
                mProductVersion = productVersion;
            }
        }

        /// <summary>
        /// Two partners paired by GetSimPosesForCASHouseholdThumbnail. partnerA is the one that
        /// appeared first in the input list, and it takes the lower of the pair's two slots.
        /// </summary>
        public struct Couple
        {
            public SimDescription partnerA;
            public SimDescription partnerB;
        }

        #endregion

        #region Public thumbnail generation methods (used for scripting)

        /// <summary>
        /// Pauses the game around the render. If no speed lock was held, it locks at Pause and
        /// unlocks afterwards. If a lock was already held, it neither locks nor unlocks, so that
        /// existing lock is left alone. The next two methods use the same bracket.
        /// </summary>
        public static bool GenerateLotThumbnail(ulong lotId, ulong contentId, uint view, ThumbnailSizeMask sizeMask)
        {
            bool wasLocked = Gameflow.GameSpeedLocked;
            if (wasLocked == false)
            {
                Gameflow.LockGameSpeed(Sims3.SimIFace.Gameflow.GameSpeed.Pause);
            }

            bool success = false;
            // Renders one view of the lot for the requested sizes.
            success = ThumbnailManager.GenerateLotThumbnailsForGroup(lotId, contentId, sizeMask, view);

            if (wasLocked == false)
            {
                Gameflow.UnlockGameSpeed();
            }

            return success;
        }

        /// <summary>
        /// Same pause bracket, around rendering the lot's full thumbnail set.
        /// </summary>
        public static bool GenerateLotThumbnailSet(ulong lotId, ulong contentId, ThumbnailSizeMask sizeMask)
        {
            bool wasLocked = Gameflow.GameSpeedLocked;
            if (wasLocked == false)
            {
                Gameflow.LockGameSpeed(Sims3.SimIFace.Gameflow.GameSpeed.Pause);
            }

            bool success = false;
            success = ThumbnailManager.GenerateLotThumbnails(lotId, contentId, sizeMask);

            if (wasLocked == false)
            {
                Gameflow.UnlockGameSpeed();
            }

            return success;
        }

        /// <summary>
        /// Same pause bracket, around ThumbnailManager.UpdateDirtyLotThumbnails.
        /// </summary>
        public static bool UpdateDirtyLotThumbnails()
        {
            bool wasLocked = Gameflow.GameSpeedLocked;
            if (wasLocked == false)
            {
                Gameflow.LockGameSpeed(Sims3.SimIFace.Gameflow.GameSpeed.Pause);
            }

            bool success = false;
            success = ThumbnailManager.UpdateDirtyLotThumbnails();

            if (wasLocked == false)
            {
                Gameflow.UnlockGameSpeed();
            }

            return success;
        }

        #endregion

        #region Thumbnail generation delegates

        /// <summary>
        /// Has to run before the manager raises either event. Each call adds another subscription
        /// with +=, so a second call would make both handlers run twice.
        /// </summary>
        public static void InitGlobalHooks()
        {
            ThumbnailManager.OnPrepareObject += new PrepareThumbnailObject(ThumbnailManager_OnPrepareObject);
            ThumbnailManager.OnStartPregeneration += new StartPregeneration(ThumbnailManager_OnStartPregeneration);
        }

        /// <summary>
        /// Requests thumbnails ahead of time for the content chosen by pregenTypeFlags and returns
        /// how many requests it issued. Each UIManager.GetThumbnailImage call counts as one. Most
        /// items are requested at sizes 0, 1 and 2, so 5 buyable ingredients, 2 recipes and no
        /// books add 21. Pet breed outfits count one each.
        /// </summary>
        private static uint ThumbnailManager_OnStartPregeneration(uint pregenTypeFlags)
        {
            uint pregeneratedCount = 0;

            // Object pregeneration needs both the object type bit and the base-game product bit
            // (0x10).
            if ((pregenTypeFlags & (uint)PregenTypes.kPregenObjects) != 0 && (pregenTypeFlags & (uint)PregenTypes.kDataBaseGame) != 0)
            {
                Sims3.Gameplay.Objects.FoodObjects.IngredientData.LoadIngredientData();
                foreach (Sims3.Gameplay.Objects.FoodObjects.IngredientData data in Sims3.Gameplay.Objects.FoodObjects.IngredientData.IngredientDataList)
                {
                    // Abstract ingredients and ingredients the store does not sell get no
                    // thumbnails.
                    if (data.IsAbstract || data.CanBuyFromStore == false)
                    {
                        continue;
                    }

                    // The loop counter is cast straight to ThumbnailSize, so sizes 0, 1 and 2 are
                    // produced.
                    for (uint i = 0; i < 3; i++)  // Pregenerate all sizes
                    {
                        UIManager.GetThumbnailImage(data.GetThumbnailKey((ThumbnailSize)i));
                        pregeneratedCount++;
                    }
                }

                // Food lives in another assembly, so it is looked up by name. Passing false makes
                // a missing type return null, and the recipe block is then skipped instead of
                // throwing.
                Type food = Type.GetType("Sims3.Gameplay.Objects.CookingObjects.Food,Sims3GameplayObjects", false);
                if (food != null)
                {
                    MethodInfo registerTargetTypes = food.GetMethod("RegisterCookingTargetTypes", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    if (registerTargetTypes != null)
                    {
                        // The method is static and takes no parameters, hence the two nulls.
                        // Cooking processes, fish data and recipes are loaded only after it and
                        // only inside this branch, so recipes are pregenerated only when both the
                        // type and the method were found.
                        registerTargetTypes.Invoke(null, null);

                        Sims3.Gameplay.Objects.FoodObjects.CookingProcessData.InitCookingProcesses();

                        Sims3.Gameplay.Objects.Fishing.Fish.ParseFishData();

                        Sims3.Gameplay.Objects.FoodObjects.Recipe.LoadRecipeData();

                        foreach (Sims3.Gameplay.Objects.FoodObjects.Recipe recipe in Sims3.Gameplay.Objects.FoodObjects.Recipe.Recipes)
                        {
                            // Each recipe's full single-serving model name is folded to a 32-bit
                            // hash. That hash is the instance of a key with type 23466547u and
                            // group 1, the same key shape the books use below.
                            string model = recipe.ModelsAndMaterials.SingleServingFull;
                            ulong key = ResourceUtils.XorFoldHashString32(model);

                            for (uint i = 0; i < 3; i++)  // Pregenerate all sizes
                            {
                                UIManager.GetThumbnailImage(new ThumbnailKey(new ResourceKey(key, 23466547u, 1), (ThumbnailSize)i));
                                pregeneratedCount++;
                            }
                        }
                    }
                }

                // Runs whether or not Food was found.
                foreach (Sims3.Gameplay.Objects.BookGeneralData data in Sims3.Gameplay.Objects.BookData.BookGeneralDataList.Values)
                {
                    // geom objects have a filehash32 equal to the instance name.  Though they get loaded with the files hash64 key.
                    ulong key = ResourceUtils.XorFoldHashString32("book_standard");
                    // All books share the book_standard model key. Their geometry and material
                    // state names are hashed into the ThumbnailKey, so each variant gets its own
                    // image.
                    uint geom = ResourceUtils.HashString32(data.GeometryState);
                    uint mtnf = ResourceUtils.HashString32(data.MaterialState);

                    for (uint i = 0; i < 3; i++)  // Pregenerate all sizes
                    {
                        UIManager.GetThumbnailImage(new ThumbnailKey(new ResourceKey(key, 23466547u, 1), (ThumbnailSize)i, geom, mtnf));
                        pregeneratedCount++;
                    }
                }
            }

            // Pet breed outfits need the CAS type bit and the kProductId10 product bit.
            if ((pregenTypeFlags & (uint)PregenTypes.kPregenCAS) != 0 && (pregenTypeFlags & (uint)PregenTypes.kProductId10) != 0)
            {
                CASAgeGenderFlags[] petSpecies = { CASAgeGenderFlags.Horse, 
                                                   CASAgeGenderFlags.Cat,
                                                   CASAgeGenderFlags.Dog,
                                                   CASAgeGenderFlags.LittleDog };

                // Breed outfit keys are resolved in the EP5 resource group, the same product that
                // the pet poses here come from.
                CASLogic.LoadPetBreedsXML();
                uint nameSpace = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5);
                foreach (CASAgeGenderFlags species in petSpecies)
                {
                    // A species without a breed list returns null and is skipped.
                    List<Sims3.UI.CAS.CASController.BreedOutfit> breedOutfits = CASLogic.GetBreedOutfitList(species);
                    if (breedOutfits != null)
                    {
                        foreach (Sims3.UI.CAS.CASController.BreedOutfit breedOutfit in breedOutfits)
                        {
                            // Each breed outfit name becomes an outfit key in the EP5 group, then
                            // a SimOutfit for the thumbnail key.
                            ResourceKey outfit = ResourceKey.CreateOutfitKey(breedOutfit.BreedOutfitName, nameSpace);
                            SimOutfit simOutfit = new SimOutfit(outfit);
                            // Breed thumbnails use the standing pose index, extra-large size only,
                            // automatic camera, and the species flags OR'd with 32u as the last
                            // argument.
                            ThumbnailKey thumbKey = new ThumbnailKey(simOutfit,
                                                                     kStandingPoseIndex,
                                                                     ThumbnailSize.ExtraLarge,
                                                                     ThumbnailCamera.Auto, 
                                                                     (uint)species | 32u);

                            UIManager.GetThumbnailImage(thumbKey);
                            pregeneratedCount++;
                        }
                    }
                }
            }

            return pregeneratedCount;
        }

        /// <summary>
        /// Called by ThumbnailManager before it renders something. The meaning of both ids and the
        /// three uint values depends on prepareType, and a false return means nothing was set up.
        /// Named cases forward to the Prepare* and Setup* methods. The default case handles two
        /// kinds of request: CAS resources, whose type id arrives in templateId, and live objects
        /// that are Sims.
        /// </summary>
        private static bool ThumbnailManager_OnPrepareObject(ObjectGuid templateId, ObjectGuid targetId, int index, uint uintVal1, 
                                                             uint uintVal2, ThumbnailSize size, uint prepareType, uint uintVal3)
        {
            switch ((PrepareType)prepareType)
            {
                case PrepareType.kPrepHousehold:
                    // templateId carries the household id here.
                    return PrepareHouseholdForThumbnail(templateId.Value);

                case PrepareType.kPrepSimProm:
                    // A horse as the first sim turns a prom request into an equestrian race photo,
                    // so the horse must come first.
                    Sim sim = GameObject.GetObject(new ObjectGuid(templateId.Value)) as Sim;
                    if (sim != null && sim.IsHorse)
                    {
                        return PrepareEquestrianRaceSimsForThumbnail(templateId.Value, targetId.Value);
                    }
                    return PreparePromSimsForThumbnail(templateId.Value, targetId.Value);

                case PrepareType.kPrepPhotoBooth:
                    return PreparePhotoBoothSimsForThumbnail(templateId.Value, targetId.Value);

                case PrepareType.kPrepSelfPhoto:
                    return PrepareSelfPhotoSimsForThumbnail(templateId.Value, targetId.Value);

                case PrepareType.kPrepUsingObject:
                    return PrepareThumbnailForSimsUsingObject(templateId.Value);

                case PrepareType.kPrepLot:
                    return PrepareLotForThumbnail(templateId.Value);

                case PrepareType.kPrepSculpture:
                    // The sculpture tables are looked up by targetId's value, which has to match
                    // the key AddSculptureInfo registered.
                    return PrepareSculptureSimForThumbnail(targetId.Value);

                case PrepareType.kPrepServoBotArena:
                    return PrepareServoBotArenaSimsForThumbnail(templateId.Value);

                // The resource key is rebuilt from the event arguments: targetId is the instance,
                // templateId the type id and uintVal1 the group. A non-zero uintVal2 asks to reuse
                // the CAS singleton's model instead of a pooled builder.
                case PrepareType.kPrepSimBuilder:
                    /*It's Sim */
                    ResourceKey key = new ResourceKey(targetId.Value, (uint)templateId.Value, uintVal1);
                    bool useCasSimbuilder = (uintVal2 != 0);
                    int ii = index;
                    int ghostIndex = -1;

                    // Keys of type 3735196956u carry age and species flags in index, so index is
                    // passed on unchanged for them.
                    if (key.TypeId != 3735196956u)
                    {
                        // Indexes 256–768 are trait verb poses and pass through. Any other index
                        // above kStandingPoseIndex becomes -1, while -4, -5 and lower keep their
                        // sentinel meaning. Worked examples: 10 gives pose -1 and ghostIndex 5; -2
                        // gives -1; 300 stays 300; -5 stays -5.
                        if (index < 256 || index > 768)
                        {
                            if (ii > kStandingPoseIndex)
                            {
                                ii = -1;
                            }
                            
                            if (index >= 6 && index < 32)
                            {
                                ghostIndex = index - 5;
                            }
                        }
                    }

                    return SetupForSimThumbnailUsingSimBuilder(key, ii, ghostIndex, useCasSimbuilder, size);

                default:
                    // These template ids are used as the type id of the resource key built below.
                    // They are the same values that SetupForCASThumbnailUsingSeparateSimbuilder
                    // checks on partKey.TypeId.
                    if (templateId.Value == 55242443ul
                        || templateId.Value == 56144010ul
                        || templateId.Value == 2480425025ul
                        || templateId.Value == 85848797ul
                        || templateId.Value == 1919433749ul
                        || templateId.Value == 55925672ul)
                    {
                        // In this case uintVal1 carries age, gender and species flags, uintVal2
                        // the builder choice and uintVal3 the group.
                        CASAgeGenderFlags ageGender = (CASAgeGenderFlags)uintVal1;
                        bool useCasBuilder = (uintVal2 != 0);
                        ResourceKey key2 = new ResourceKey(targetId.Value, (uint)templateId.Value, uintVal3);
                        if (useCasBuilder)
                        {
                            return SetupForCASThumbnailUsingCASSimbuilder(key2, index, ageGender, size);
                        }
                        else
                        {
                            return SetupForCASThumbnailUsingSeparateSimbuilder(key2, index, ageGender, size);
                        }
                    }
                    else
                    {
                        // Any other template must resolve to a proxy whose target is a Sim;
                        // otherwise false is returned and nothing is prepared.
                        IScriptProxy proxy = Simulator.GetProxyPreInit(templateId);
                        if (proxy == null)
                        {
                            return false;
                        }

                        object target = proxy.Target;
                        if (target == null)
                        {
                            return false;
                        }

                        Sim sim2 = target as Sim;
                        if (sim2 != null)
                        {
                            // Indexes 6–31 request the ghost look. The index is read as a MoodID
                            // to get the death type, except for EP11 bots, which use the ServoBot
                            // death type.
                            if (index >= 6 && index < 32)
                            {
                                uint deathState;
                                if (sim2.SimDescription.IsEP11Bot)
                                { deathState = (uint)(SimDescription.DeathType.ServoBot); }
                                else
                                { deathState = (uint)SimDescription.GetDeathTypeFromMoodID((MoodID)index); }
                                World.ObjectSetGhostState(targetId, deathState, (uint)(sim2.SimDescription.AgeGenderSpecies));
                            }

                            // Vampire, werewolf and genie overrides exclude one another in that
                            // priority. The alien override is checked separately, so it can be
                            // applied after one of them.
                            if (sim2.SimDescription.IsVampire)
                            {
                                World.ObjectSetVisualOverride(targetId, eVisualOverrideTypes.Vampire, null);
                            }
                            else if (sim2.SimDescription.IsWerewolf)
                            {
                                World.ObjectSetVisualOverride(targetId, eVisualOverrideTypes.Werewolf, null);
                            }
                            else if (sim2.SimDescription.IsGenie)
                            {
                                World.ObjectSetVisualOverride(targetId, eVisualOverrideTypes.Genie, null);
                            }

                            if (sim2.SimDescription.IsAlien)
                            {
                                World.ObjectSetVisualOverride(targetId, eVisualOverrideTypes.Alien, null);
                            }

                            // A sim with a Service gets its Servo outfit; otherwise its Everyday
                            // outfit is used.
                            SimOutfit outfit;
                            
                            // Make sure the outfit we build is appropriate for its age
                            if (sim2.Service == null)
                            {
                                outfit = sim2.SimDescription.GetOutfit(OutfitCategories.Everyday, 0);
                            }
                            else
                            {
                                outfit = sim2.SimDescription.GetOutfit(OutfitCategories.Servo, 0);
                            }
                            
                            // The outfit is used only when its age bits equal the sim's current
                            // age. A missing or mismatched outfit returns false. The pose comes
                            // from the outfit's own age and species bits.
                            if (outfit != null && ((CASAgeGenderFlags)outfit.AgeGenderSpecies & CASAgeGenderFlags.AgeMask) == sim2.SimDescription.Age)
                            {
                                CASUtils.SetOutfitInGameObject(outfit.Key, targetId);

                                // target is some other Sim type object
                                SelectSimPose(index, 
                                              (CASAgeGenderFlags)outfit.AgeGenderSpecies & CASAgeGenderFlags.AgeMask,
                                              (CASAgeGenderFlags)outfit.AgeGenderSpecies & CASAgeGenderFlags.SpeciesMask,
                                              0,
                                              false);
                                return true;
                            }
                        }
                        return false;
                    }
            }
        }
        #endregion

        #region Lot setup support

        /// <summary>
        /// Returns the position of the first non-null ShellDoor on the lot. It returns
        /// Vector3.Invalid when the type can't be loaded by name, the query returns null, or the
        /// lot has no shell door.
        /// </summary>
        private static Vector3 GetShellDoorPosition(Lot lot)
        {
            Vector3 position = Vector3.Invalid;
            Type type = Type.GetType("Sims3.Gameplay.Objects.Door.ShellDoor,Sims3GameplayObjects", false);
            if (type != null)
            {
                Array objects = Sims3.SimIFace.Queries.GetObjects(type, lot.LotId);
                if (objects != null)
                {
                    foreach (CommonDoor shellDoor in objects)
                    {
                        if (shellDoor != null)
                        {
                            position = shellDoor.Position;
                            break;
                        }
                    }
                }
            }
            return position;
        }

        /// <summary>
        /// Aims the lot camera from the front door. The view starts as the reverse of the door's
        /// forward vector and becomes the forward vector when the outdoor side is not the door's
        /// Front. Fails only when the lot has no front door.
        /// </summary>
        private static bool LegacyPrepareLotForThumbnail(Lot lot)
        {
            Door frontDoor = lot.FindFrontDoor();
            if (frontDoor == null)
            {
                return false;
            }

            // Initially, assume that the door faces inward.
            Vector3 lotView = -frontDoor.ForwardVector;
            CommonDoor.tSide side = frontDoor.GetOutdoorSide();
            if (side != CommonDoor.tSide.Front)
            {
                lotView = frontDoor.ForwardVector;
            }

            ThumbnailManager.SetLotView(lotView);
            return true;
        }

        /// <summary>
        /// Sets the direction the lot camera looks along and always returns true. A lot without a
        /// shell door but with a front door uses the legacy door rule. Otherwise a view source is
        /// chosen, and the view points from the nearest entry point toward the lot centre. A
        /// missing lot falls back to +Z.
        /// </summary>
        private static bool PrepareLotForThumbnail(ulong lotId)
        {
            Vector3 lotView = Vector3.UnitZ;
            Lot lot = LotManager.GetLot(lotId);
            if (lot != null)
            {
                Vector3 position = GetShellDoorPosition(lot);
                if (position == Vector3.Invalid && LegacyPrepareLotForThumbnail(lot))
                {
                    return true;
                }
                Vector3 mailboxPosition = Vector3.Invalid;
                Mailbox mailbox = lot.FindMailbox();
                if (mailbox != null)
                {
                    mailboxPosition = mailbox.Position;
                }
                Vector3 lotMainEntranceLocation = Vector3.Invalid;
                World.GetLotMainEntranceLocation(lot.LotId, out lotMainEntranceLocation);
                Vector3 lotEntryPoint = Vector3.Invalid;
                // An empty entry-point array is recomputed once before it is read.
                if (lot.LotEntryPnts.Length == 0)
                {
                    lot.UpdateLotPosition();
                }
                // The first entry point is kept as the last-resort view source only when the lot
                // has more than one entry point.
                if (lot.LotEntryPnts.Length > 1)
                {
                    lotEntryPoint = lot.LotEntryPnts[0];
                }
                Vector3 viewSource = Vector3.Invalid;
                // View source priority: main entrance, then shell door, then mailbox, then that
                // entry point. If the source is still Invalid, the +Z default stays.
                if (lotMainEntranceLocation != Vector3.Invalid)
                {
                    viewSource = lotMainEntranceLocation;
                }
                else if (position != Vector3.Invalid)
                {
                    viewSource = position;
                }
                else if (mailboxPosition != Vector3.Invalid)
                {
                    viewSource = mailboxPosition;
                }
                else
                {
                    viewSource = lotEntryPoint;
                }
                if (viewSource != Vector3.Invalid)
                {
                    // Among at most the first four entry points, picks the nearest one whose
                    // squared distance is under 10000, that is closer than 100 units. When none is
                    // that close, the view source itself serves as the entry point.
                    Vector3 closestEntryPoint = viewSource;
                    float closestDistanceSqr = 10000f;
                    uint numEntryPoints = (uint)Math.Min(4, lot.LotEntryPnts.Length);
                    for (uint i = 0; i < numEntryPoints; i++)
                    {
                        float distanceSqr = (viewSource - lot.LotEntryPnts[i]).LengthSqr();
                        if (distanceSqr < closestDistanceSqr)
                        {
                            closestEntryPoint = lot.LotEntryPnts[i];
                            closestDistanceSqr = distanceSqr;
                        }
                    }
                    Vector3 centerPosition = lot.GetCenterPosition();
                    // Heights below sea level are raised to it for the source, the centre and the
                    // entry point. SameWorld lots with subtype 0x50 keep their real heights.
                    if ((lot.LotType != LotType.SameWorld) || (lot.LotSubType != 0x50))
                    {
                        float seaLevel = World.GetSeaLevel();
                        if (viewSource.y < seaLevel)
                        {
                            viewSource.y = seaLevel;
                        }
                        if (centerPosition.y < seaLevel)
                        {
                            centerPosition.y = seaLevel;
                        }
                        if (closestEntryPoint.y < seaLevel)
                        {
                            closestEntryPoint.y = seaLevel;
                        }
                    }
                    // A direction is used only when the squared gap exceeds 2, about 1.41 units.
                    // Otherwise the next option is tried, ending at +Z. Example: centre (10, 0,
                    // 10) and entry (10, 0, 0) differ by (0, 0, 10), squared length 100, so the
                    // view is (0, 0, 1).
                    if ((centerPosition - closestEntryPoint).LengthSqr() > 2f)
                    {
                        lotView = (centerPosition - closestEntryPoint).Normalize();
                    }
                    else if ((centerPosition - viewSource).LengthSqr() > 2f)
                    {
                        lotView = (centerPosition - viewSource).Normalize();
                    }
                    else
                    {
                        lotView = Vector3.UnitZ;
                    }
                }
            }
            ThumbnailManager.SetLotView(lotView);
            return true;
        }

        #endregion

        #region Sim setup support

        /// <summary>
        /// Advances the cursor for the next front slot for grown-ups. With incrementNaturally it
        /// simply adds one. Otherwise it steps 0, 1, 2, 3, 4, 5, then 7, then 6, then -1, visiting
        /// 7 before 6. Values the switch doesn't list, such as -1, are left unchanged.
        /// </summary>
        private static void IncrementLowestUnusedSlot(ref int lowestUnusedSlot, bool incrementNaturally)
        {
            if (incrementNaturally)
            {
                ++lowestUnusedSlot;
                return;
            }

            switch (lowestUnusedSlot)
            {
                case 0:
                    lowestUnusedSlot = 1;
                    break;

                case 1:
                    lowestUnusedSlot = 2;
                    break;

                case 2:
                    lowestUnusedSlot = 3;
                    break;

                case 3:
                    lowestUnusedSlot = 4;
                    break;

                case 4:
                    lowestUnusedSlot = 5;
                    break;

                case 5:
                    lowestUnusedSlot = 7;
                    break;

                case 7:
                    lowestUnusedSlot = 6;
                    break;

                case 6:
                    lowestUnusedSlot = -1;
                    break;
            }
        }

        /// <summary>
        /// Counterpart for the back-filling cursor used by children and unplaced little ones. With
        /// decrementNaturally it subtracts one. Otherwise, starting at 6, it steps 6, 7, 5, 4, 3,
        /// 2, 1, 0 and then -1. Unlisted values stay unchanged.
        /// </summary>
        private static void DecrementHighestUnusedSlot(ref int highestUnusedSlot, bool decrementNaturally)
        {
            if (decrementNaturally)
            {
                --highestUnusedSlot;
                return;
            }

            switch (highestUnusedSlot)
            {
                case 1:
                    highestUnusedSlot = 0;
                    break;

                case 2:
                    highestUnusedSlot = 1;
                    break;

                case 3:
                    highestUnusedSlot = 2;
                    break;

                case 4:
                    highestUnusedSlot = 3;
                    break;

                case 5:
                    highestUnusedSlot = 4;
                    break;

                case 7:
                    highestUnusedSlot = 5;
                    break;

                case 6:
                    highestUnusedSlot = 7;
                    break;

                case 0:
                    highestUnusedSlot = -1;
                    break;
            }
        }

        /// <summary>
        /// Builds a solo household pose name from age, gender and slot, and increments nameSpace so
        /// this sim gets its own number. An adult male in slot 0 gets
        /// a_solo_male_portraitPose_slot01; children and toddlers drop the gender part. A baby
        /// instead gets the hold-left-arm baby pose offset by its slot's displacement, and that
        /// name does not go through CreatePoseString.
        /// </summary>
        private static PoseInfo GetSoloPoseInfo(SimDescription desc, int slot, ThumbnailType thumbnailType, ref uint nameSpace)
        {
            string ponyPrefix = "";

            string genderPrefix = (desc.Gender == CASAgeGenderFlags.Male) ? "male_" : "female_";

            switch (desc.Age)
            {
                case CASAgeGenderFlags.Adult:
                case CASAgeGenderFlags.Elder:
                case CASAgeGenderFlags.YoungAdult:
                    ponyPrefix = "a";
                    break;

                case CASAgeGenderFlags.Teen:
                    // Teens use their own clips only in slots 5 and 7; in other slots they share
                    // the adult clips.
                    if (slot == 5 || slot == 7)
                    {
                        ponyPrefix = "t";
                    }
                    else
                    {
                        ponyPrefix = "a";
                    }
                    break;

                case CASAgeGenderFlags.Child:
                    ponyPrefix = "c";
                    genderPrefix = "";
                    break;

                case CASAgeGenderFlags.Toddler:
                    genderPrefix = "";
                    ponyPrefix = "p";
                    break;
                case CASAgeGenderFlags.Baby:
                    return new PoseInfo("a2b_portraitPose_holdLeftArm_baby", SlotDisplacements[slot], 0.0f, ++nameSpace);
            }

            // An age outside the switch leaves the pony prefix empty, producing a name that starts
            // with _solo_.
            string mySimPose = ponyPrefix + "_solo_" + genderPrefix + "portraitPose_slot0" + (slot + 1);
            mySimPose = CreatePoseString(mySimPose, thumbnailType);
            return new PoseInfo(mySimPose, ProductVersion.BaseGame, Vector2.Zero, 0.0f, ++nameSpace);
        }

        /// <summary>
        /// Solo pose for a pet or horse in a slot, taken from EP5 content with no displacement or
        /// rotation. An adult dog in slot 2 gives ad_solo_portraitPoses_slot3_x. Little dogs use l
        /// as adults and d as children. Ages other than Adult and Elder use the c prefix.
        /// </summary>
        private static PoseInfo GetSoloPetPoseInfo(SimDescription desc, int slot, ref uint nameSpace)
        {
            string ponyPrefix = "";
            string species = "";

            if (desc.Age == CASAgeGenderFlags.Adult || desc.Age == CASAgeGenderFlags.Elder)
            {
                ponyPrefix = "a";
            }
            else
            {
                ponyPrefix = "c";
            }

            switch (desc.Species)
            {
                case CASAgeGenderFlags.Dog:
                    species = "d";
                    break;
                case CASAgeGenderFlags.LittleDog:
                    species = desc.Child ? "d" : "l";
                    break;
                case CASAgeGenderFlags.Cat:
                    species = "c";
                    break;
                case CASAgeGenderFlags.Horse:
                    species = "h";
                    break;
                case CASAgeGenderFlags.Deer:
                    species = "b";
                    break;
                case CASAgeGenderFlags.Raccoon:
                    species = "c";
                    break;
            }

            string mySimPose = ponyPrefix + species + "_solo_portraitPoses_slot" + (slot + 1) + "_x";
            return new PoseInfo(mySimPose, ProductVersion.EP5, Vector2.Zero, 0.0f, ++nameSpace);      //Pets use EP5 content
        }

        /// <summary>
        /// Chooses one half of a paired pose for a sim in simSlot whose partner is in partnerSlot.
        /// Slots 0, 4 and 6, plus slot 1 or 2 when the partner is not the slot just before, get the
        /// A half and increment nameSpace. The B half reuses that number, and since couples are
        /// placed A first in slot order, both partners share it. For a couple in slots 1 and 2,
        /// SlotDisplacements[1] minus [0] is (0.6, 0), which is added to each half's base offset.
        /// </summary>
        private static PoseInfo GetCouplePoseInfo(int simSlot, int partnerSlot, ThumbnailType thumbnailType, ref uint nameSpace)
        {
            string pose = string.Empty;
            Vector2 displacement = Vector2.Zero;
            float rotation = 0f;
            uint nameSpaceOffset = 0;

            switch (simSlot)
            {
                case 0:
                    pose = "a2a_couple_simA_portraitPose_armBehindBack_x";           
                    displacement = kDisplacementA;
                    rotation = kRotationA;
                    nameSpaceOffset = ++nameSpace;
                    break;

                case 1:
                    if (partnerSlot == 0)
                    {
                        pose = "a2a_couple_simB_portraitPose_armBehindBack_y";
                        displacement = kDisplacementB;
                        rotation = kRotationB;
                        nameSpaceOffset = nameSpace;
                    }
                    else
                    {
                        pose = "a2a_couple_simA_portraitPose_armBehindBack_x";
                        displacement = SlotDisplacements[1] - SlotDisplacements[0] + kDisplacementA;
                        rotation = kRotationA;
                        nameSpaceOffset = ++nameSpace;
                    }
                    break;

                case 2:
                    if (partnerSlot == 1)
                    {
                        pose = "a2a_couple_simB_portraitPose_armBehindBack_y";
                        displacement = SlotDisplacements[1] - SlotDisplacements[0] + kDisplacementB;
                        rotation = kRotationB;
                        nameSpaceOffset = nameSpace;
                    }
                    else
                    {
                        pose = "a2a_couple_simA_portraitPose_armOnShoulder_x";
                        displacement = SlotDisplacements[2] + kDisplacementA;
                        rotation = kRotationA;
                        nameSpaceOffset = ++nameSpace;
                    }
                    break;

                case 3:
                    pose = "a2a_couple_simB_portraitPose_armOnShoulder_y";
                    displacement = SlotDisplacements[2] + kDisplacementB;
                    rotation = kRotationB;
                    nameSpaceOffset = nameSpace;
                    break;

                case 4:
                    pose = "a2a_couple_simA_portraitPose_kneelingArmOnShoulder_x";
                    displacement = kDisplacementA;
                    rotation = kRotationA;
                    nameSpaceOffset = ++nameSpace;
                    break;

                case 5:
                    pose = "a2a_couple_simB_portraitPose_kneelingArmOnShoulder_y";
                    displacement = kDisplacementB;
                    rotation = kRotationB;
                    nameSpaceOffset = nameSpace;
                    break;

                case 6:
                    pose = "a2a_couple_simA_portraitPose_kneelingSquatBeside_x";
                    displacement = kDisplacementA;
                    rotation = kRotationA;
                    nameSpaceOffset = ++nameSpace;
                    break;

                case 7:
                    pose = "a2a_couple_simB_portraitPose_kneelingSquatBeside_y";
                    displacement = kDisplacementB;
                    rotation = kRotationB;
                    nameSpaceOffset = nameSpace;
                    break;

                // Slots outside 0–7 get a placeholder name, zero displacement and namespace 0.
                default:
                    pose = "UnexpectedHouseholdPortraitSlotPose";
                    displacement = Vector2.Zero;
                    rotation = kRotationA;
                    nameSpaceOffset = 0;
                    break;
            }

            return new PoseInfo(CreatePoseString(pose, thumbnailType), ProductVersion.BaseGame, displacement, rotation, nameSpaceOffset);
        }

        /// <summary>
        /// For greeting cards, inserts FGC_ after the first underscore, so
        /// a2a_couple_simA_portraitPose_armBehindBack_x becomes
        /// a2a_FGC_couple_simA_portraitPose_armBehindBack_x. A name without an underscore gets FGC_
        /// at the front, because IndexOf returns -1. Household names pass through unchanged.
        /// </summary>
        private static string CreatePoseString(string defaultString, ThumbnailType thumbnailType)
        {
            string returnVal = defaultString;

            switch (thumbnailType)
            {
                case ThumbnailType.kGreetingCard:
                    int index = returnVal.IndexOf(kPoseStringDelim);
                    returnVal = returnVal.Insert(index + 1, kGreetingCardPoseString);
                
                    break;
            }

            return returnVal;
        }
        #endregion

        #region Sim list sorting support

        /* put a sim in requested slot */
        static void PutSimInSlot(List<SimDescription>[] slots, Hashtable simSlots, int slot, SimDescription desc)
        {
            // Records the sim both in the slot's list and in simSlots, which maps each description
            // to its slot index. An out-of-range slot, such as -1 after the cursor runs out, is
            // ignored and the sim stays unplaced.
            if (slot >= 0 && slot < slots.Length)
            {
                slots[slot].Add(desc);
                simSlots[desc] = slot;
            }
        }

        /// <summary>
        /// Picks one of slots 1, 2 and 6 for a lone grown-up, using RandomUtil.GetInt(2) as the
        /// array index.
        /// </summary>
        private static int GetSingletonGrownupSlot()
        {
            int[] candidateSlots = { 1, 2, 6 };

            return candidateSlots[RandomUtil.GetInt(candidateSlots.Length - 1)];
        }

        #endregion

        #region Household Portrait and related support

        /* Fill in a table in the form DescriptionToPoseStringHash with sim pose information for a group of sims */
        static Hashtable GetSimPosesForCASHouseholdThumbnail(List<SimDescription> sims, ThumbnailType thumbnailType)
        {
            // Assigns each SimDescription a PoseInfo for a group portrait in three phases. First
            // the sims are sorted into couples, age groups, pets and horses. Next they are dropped
            // into the eight layout slots. Last, each slot's occupants determine a solo, couple or
            // holding pose. Sims that never land in a slot 0–7, such as all couple members when
            // there are more than four couples, get no entry. nameSpace counts up so the members
            // of one combined pose share a number.
            int numHumansNonChild = 0;
            int singletonHumanSlot = -1;
            int currentSim = 0;
            uint nameSpace = 0;

            /* check for humans, children cannot be placed in the background by themselves since they need an adult
             * to cause the backdrop they should be standing in to appear, otherwise the child will be standing in black space */
            foreach (SimDescription desc in sims)
            {
                // Counts humans aged Teen or older and remembers the index of the last one seen;
                // when the count is 1, that index is the lone grown-up.
                if (desc.IsHuman && desc.Age >= CASAgeGenderFlags.Teen)
                {
                    numHumansNonChild++;
                    singletonHumanSlot = currentSim;
                }
                ++currentSim;
            }

            /* Slots for household (used to order sims from left to right, front to back
             * 4 5 6 7
             * 0 1 2 3
             *       x
             */
            List<SimDescription>[] slot = { new List<SimDescription>(),
                                            new List<SimDescription>(),
                                            new List<SimDescription>(),
                                            new List<SimDescription>(), 
                                            new List<SimDescription>(), 
                                            new List<SimDescription>(), 
                                            new List<SimDescription>(), 
                                            new List<SimDescription>(), 
                                            new List<SimDescription>(), 
                                            new List<SimDescription>() };

            // Ten lists back the slot table. PutSimInSlot accepts indexes up to 9, and plain
            // stepping can move a cursor past 7, but the pose loop below reads only 0–7.
            Hashtable results = new Hashtable();

            // Maps a description to the slot it was put in; used below to find where a partner
            // stands.
            Hashtable simSlots = new Hashtable();

            /* Need copies of the lists since we'll be removing from these lists */
            List<SimDescription> tmpList = new List<SimDescription>(sims);

            /* sort people by how many of them there are */
            List<Couple> couples = new List<Couple>();
            List<SimDescription> babies = new List<SimDescription>();
            List<SimDescription> toddlers = new List<SimDescription>();
            List<SimDescription> children = new List<SimDescription>();
            List<SimDescription> teens = new List<SimDescription>();
            List<SimDescription> oldies = new List<SimDescription>();
            List<SimDescription> elders = new List<SimDescription>();
            List<SimDescription> singles = new List<SimDescription>();
            List<SimDescription> pets = new List<SimDescription>();
            List<SimDescription> horses = new List<SimDescription>();

            // Consumes tmpList from the front. A human whose partner is still in the list forms a
            // Couple, and the partner is removed too, so each couple is recorded once. Other
            // humans go to an age bucket. Non-humans split into horses, child-age pets and the
            // rest, which go to singles.
            while (tmpList.Count > 0)
            {
                SimDescription desc = tmpList[0];

                if (desc.IsHuman)
                {
                    // Removing the partner before RemoveAt(0) keeps desc at index 0, because the
                    // partner always sits later in the list.
                    if (tmpList.Remove(desc.Partner))
                    {
                        Couple tmpCouple;
                        tmpCouple.partnerA = desc;
                        tmpCouple.partnerB = desc.Partner;
                        couples.Add(tmpCouple);
                    }
                    else
                    {
                        switch (desc.Age)
                        {
                            case CASAgeGenderFlags.Baby:
                                babies.Add(desc);
                                break;
                            case CASAgeGenderFlags.Toddler:
                                toddlers.Add(desc);
                                break;
                            case CASAgeGenderFlags.Child:
                                children.Add(desc);
                                break;
                            case CASAgeGenderFlags.Teen:
                                teens.Add(desc);
                                break;
                            case CASAgeGenderFlags.YoungAdult:
                            case CASAgeGenderFlags.Adult:
                                oldies.Add(desc);
                                break;
                            case CASAgeGenderFlags.Elder:
                                elders.Add(desc);
                                break;
                        }
                    }
                }
                else
                {
                    if (desc.IsHorse) // must do IsHorse before IsChild because horse may return true on IsChild
                    {
                        horses.Add(desc);
                    }
                    else if (desc.Age == CASAgeGenderFlags.Child)
                    {
                        pets.Add(desc);
                    }
                    else
                    {
                        singles.Add(desc);
                    }
                }
                tmpList.RemoveAt(0);
            }

            // upperSlot is where children and unplaced little ones start, filling from the back
            // row. It begins at 7 when non-human singles are present or for greeting cards,
            // otherwise at 6. The same condition switches every cursor step to plain plus or minus
            // one.
            int upperSlot = (singles.Count > 0 || thumbnailType == ThumbnailType.kGreetingCard) ? 7 : 6;
            int lowerSlot = 0;

            // Couples take adjacent slots from the front left. Four couples fill all eight slots,
            // three fill 0–5 and set 7 as the next grown-up slot, and two fill 0–3. A single
            // couple stands in the middle at slots 1 and 2. More than four couples match no case,
            // and none of them are placed.
            switch (couples.Count)
            {
                case 4:
                    PutSimInSlot(slot, simSlots, 0, couples[0].partnerA);
                    PutSimInSlot(slot, simSlots, 1, couples[0].partnerB);
                    PutSimInSlot(slot, simSlots, 2, couples[1].partnerA);
                    PutSimInSlot(slot, simSlots, 3, couples[1].partnerB);
                    PutSimInSlot(slot, simSlots, 4, couples[2].partnerA);
                    PutSimInSlot(slot, simSlots, 5, couples[2].partnerB);
                    PutSimInSlot(slot, simSlots, 6, couples[3].partnerA);
                    PutSimInSlot(slot, simSlots, 7, couples[3].partnerB);
                    break;

                case 3:
                    PutSimInSlot(slot, simSlots, 0, couples[0].partnerA);
                    PutSimInSlot(slot, simSlots, 1, couples[0].partnerB);
                    PutSimInSlot(slot, simSlots, 2, couples[1].partnerA);
                    PutSimInSlot(slot, simSlots, 3, couples[1].partnerB);
                    PutSimInSlot(slot, simSlots, 4, couples[2].partnerA);
                    PutSimInSlot(slot, simSlots, 5, couples[2].partnerB);
                    lowerSlot = 7;
                    break;

                case 2:
                    PutSimInSlot(slot, simSlots, 0, couples[0].partnerA);
                    PutSimInSlot(slot, simSlots, 1, couples[0].partnerB);
                    PutSimInSlot(slot, simSlots, 2, couples[1].partnerA);
                    PutSimInSlot(slot, simSlots, 3, couples[1].partnerB);
                    lowerSlot = 4;
                    break;

                case 1:
                    PutSimInSlot(slot, simSlots, 1, couples[0].partnerA);
                    PutSimInSlot(slot, simSlots, 2, couples[0].partnerB);
                    break;
            }

            // put the grown ups in order of Elders-Adults-Teens
            if (numHumansNonChild == 1)
            {
                // With exactly one grown-up, that sim takes one chosen slot. Greeting cards use
                // slot 1. Households use slot 1 when pets or non-human singles are present and a
                // random slot otherwise. If the chosen slot equals either cursor, that cursor
                // steps past it.
                int singletonGrownupSlot = 0;

                if (thumbnailType == ThumbnailType.kGreetingCard)
                {
                    singletonGrownupSlot = 1; // a near middle slot
                }
                else
                {
                    singletonGrownupSlot = (singles.Count > 0 || pets.Count > 0) ? 1 : GetSingletonGrownupSlot();
                }

                // sims[singletonHumanSlot] is the lone grown-up counted by the first loop.
                PutSimInSlot(slot, simSlots, singletonGrownupSlot, sims[singletonHumanSlot]);

                if (singletonGrownupSlot == upperSlot)
                {
                    DecrementHighestUnusedSlot(ref upperSlot, (singles.Count > 0 || thumbnailType == ThumbnailType.kGreetingCard));
                }

                if (singletonGrownupSlot == lowerSlot)
                {
                    IncrementLowestUnusedSlot(ref lowerSlot, (singles.Count > 0 || thumbnailType == ThumbnailType.kGreetingCard));
                }
            }
            else
            {
                // Otherwise grown-ups go into the front slots in the order elders, adults, teens.
                // After each placement the cursor keeps stepping until it reaches an empty slot or
                // drops to 0 or below.
                foreach (SimDescription desc in elders)
                {
                    PutSimInSlot(slot, simSlots, lowerSlot, desc);
                    do
                    {
                        IncrementLowestUnusedSlot(ref lowerSlot, (singles.Count > 0 || thumbnailType == ThumbnailType.kGreetingCard));
                    } while (lowerSlot > 0 && slot[lowerSlot].Count > 0);
                }

                foreach (SimDescription desc in oldies)
                {
                    PutSimInSlot(slot, simSlots, lowerSlot, desc);
                    do
                    {
                        IncrementLowestUnusedSlot(ref lowerSlot, (singles.Count > 0 || thumbnailType == ThumbnailType.kGreetingCard));
                    } while (lowerSlot > 0 && slot[lowerSlot].Count > 0);
                }

                foreach (SimDescription desc in teens)
                {
                    PutSimInSlot(slot, simSlots, lowerSlot, desc);
                    do
                    {
                        IncrementLowestUnusedSlot(ref lowerSlot, (singles.Count > 0 || thumbnailType == ThumbnailType.kGreetingCard));
                    } while (lowerSlot > 0 && slot[lowerSlot].Count > 0);
                }
            }

            // Children fill from upperSlot toward the front, skipping occupied slots in the same
            // way.
            foreach (SimDescription desc in children)
            {
                PutSimInSlot(slot, simSlots, upperSlot, desc);
                do
                {
                    DecrementHighestUnusedSlot(ref upperSlot, (singles.Count > 0 || thumbnailType == ThumbnailType.kGreetingCard));
                } while (upperSlot > 0 && slot[upperSlot].Count > 0);
            }

            // Babies first try to join a slot that already holds one or two sims. Once a baby
            // finds none, bPreferChildSlot turns off, and every later baby and toddler goes to
            // upperSlot.
            bool bPreferChildSlot = true;
            foreach (SimDescription desc in babies)
            {
                int xSlot = -1;
                CASAgeGenderFlags age = CASAgeGenderFlags.Child;

                if (bPreferChildSlot)
                {
                    // Scans slots 0–7 for a first occupant who is the baby's parent or older than
                    // the best age so far, starting from Child; a non-parent match keeps being
                    // replaced by an older one. A parent match ends the scan. If the match's
                    // partner is in the group and stands alone in a later slot, the baby goes to
                    // the partner's slot instead.
                    for (int i = 0; i < 8; ++i)
                    {
                        List<SimDescription> slotList = slot[i];

                        if (slotList.Count > 0 && slotList.Count < 3)
                        {
                            SimDescription foundTarget = slotList[0];

                            if (desc.Genealogy.Parents.Contains(foundTarget.Genealogy) || foundTarget.Age > age)
                            {
                                if (foundTarget.Partner != null && sims.Contains(foundTarget.Partner) && (int)simSlots[foundTarget.Partner] > i && slot[(int)simSlots[foundTarget.Partner]].Count == 1)
                                {
                                    xSlot = (int)simSlots[foundTarget.Partner];
                                }
                                else
                                {
                                    xSlot = i;
                                }

                                if (desc.Genealogy.Parents.Contains(foundTarget.Genealogy))
                                {
                                    break; // prefer to put with parents, that's the best side by side association
                                }

                                age = foundTarget.Age;
                            }
                        }
                    }
                }

                if (xSlot != -1)
                {
                    PutSimInSlot(slot, simSlots, xSlot, desc);
                }
                else
                {
                    bPreferChildSlot = false;
                    PutSimInSlot(slot, simSlots, upperSlot, desc);
                    do
                    {
                        DecrementHighestUnusedSlot(ref upperSlot, (singles.Count > 0 || thumbnailType == ThumbnailType.kGreetingCard));
                    } while (upperSlot > 0 && slot[upperSlot].Count > 0);
                }
            }

            // Toddlers look for a slot whose single occupant has no partner in the group, and take
            // the oldest such occupant older than Teen. Only the first toddler can be placed this
            // way. After it, noOadultSolo skips the search, and later toddlers go to upperSlot.
            bool noOadultSolo = false;
            foreach (SimDescription desc in toddlers)
            {
                int rtSlot = -1;
                CASAgeGenderFlags age = CASAgeGenderFlags.Teen;

                if (bPreferChildSlot && noOadultSolo == false)
                {
                    for (int i = 0; i < 8; ++i)
                    {
                        List<SimDescription> slotList = slot[i];

                        if (slotList.Count > 0 && slotList.Count < 2)
                        {
                            SimDescription foundTarget = slotList[0];

                            if (foundTarget.Partner == null || sims.Contains(foundTarget.Partner) == false)
                            {
                                if (foundTarget.Age > age)
                                {
                                    rtSlot = i;
                                    age = foundTarget.Age;
                                }
                            }
                        }
                    }
                }

                if (rtSlot != -1)
                {
                    PutSimInSlot(slot, simSlots, rtSlot, desc);
                    noOadultSolo = true;
                }
                else
                {
                    bPreferChildSlot = false;
                    PutSimInSlot(slot, simSlots, upperSlot, desc);
                    do
                    {
                        DecrementHighestUnusedSlot(ref upperSlot, (singles.Count > 0 || thumbnailType == ThumbnailType.kGreetingCard));
                    } while (upperSlot > 0 && slot[upperSlot].Count > 0);
                }
            }

            // Child-age pets join the first of the front slots 0–3 whose first occupant is a human
            // of Child age or older. That human must be alone or already with one non-human of the
            // same dog-or-not kind. A pet with no such slot joins singles and gets a solo spot
            // later.
            foreach (SimDescription desc in pets)
            {
                int petSlot = -1;
                bool tempPreferChildSlot = true;

                if (tempPreferChildSlot)
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        List<SimDescription> slotList = slot[i];

                        if (slotList.Count > 0 && slotList.Count < 3)
                        {
                            SimDescription foundTarget = slotList[0];

                            // pets can only be on a human's slot
                            if (foundTarget.Age >= CASAgeGenderFlags.Child && foundTarget.IsHuman)
                            {
                                // also make sure there are no children or babies present/toddlers
                                if (slotList.Count < 2 || (slotList[1].IsHuman == false && slotList[1].IsADogSpecies == desc.IsADogSpecies))
                                {
                                    petSlot = i;
                                    break; // found one
                                }
                            }
                        }
                    }
                }

                if (petSlot != -1)
                {
                    PutSimInSlot(slot, simSlots, petSlot, desc);
                }
                else
                {
                    tempPreferChildSlot = false;
                    singles.Add(desc);
                }
            }

            // calculate poses for singles and couples

            // for every slot
            for (int i = 0; i < 8; ++i)
            {
                // Second phase: poses are chosen from how many sims share each slot 0–7. Counts
                // outside 1–3, and a lone non-human, get no pose in this loop.
                Vector2 displacement = SlotDisplacements[i];
                List<SimDescription> list = slot[i];
                switch (list.Count)
                {
                    case 1:
                        SimDescription xDesc = list[0];
                        if (xDesc.IsHuman)
                        {
                            // A lone human gets a solo pose unless their partner was placed too.
                            // With the partner alone in a slot, the two form a couple pose. With
                            // the partner holding a baby, this sim takes the couple-with-baby A
                            // half, offset relative to Slot3Displacement. In any other case the
                            // sim falls back to a solo pose.
                            if (xDesc.Partner == null || simSlots.Contains(xDesc.Partner) == false)
                            {
                                results[xDesc] = GetSoloPoseInfo(xDesc, i, thumbnailType, ref nameSpace); // xDesc is alone in his/her slot
                            }
                            else if (slot[(int)simSlots[xDesc.Partner]].Count == 1)
                            {
                                results[xDesc] = GetCouplePoseInfo(i, (int)simSlots[xDesc.Partner], thumbnailType, ref nameSpace); // the partner is their partner who's alone in their slot
                            }
                            else if (slot[(int)simSlots[xDesc.Partner]].Count == 2 && slot[(int)simSlots[xDesc.Partner]][1].Age == CASAgeGenderFlags.Baby)
                            {
                                results[xDesc] = new PoseInfo(
                                        CreatePoseString("a2a_couple_simA_portraitPose_coupleHoldingBaby_x", thumbnailType), /* pose */
                                        displacement - Slot3Displacement, /* displacement */
                                        kRotationA, /* rotation */
                                        ++nameSpace /* partition */
                                        );
                                // the partner is holding a baby already so just use the left arm pose
                            }
                            else
                            {
                                results[xDesc] = GetSoloPoseInfo(xDesc, i, thumbnailType, ref nameSpace); // the partner could be holding a single pet
                            }
                        }
                        break;

                    case 2:

                        // Two in a slot: a human second occupant is a baby or toddler in the first
                        // sim's arms, and a non-human one is a pet being held.
                        SimDescription ppDesc = list[0];
                        SimDescription pDesc = list[1];
                        if (pDesc.IsHuman)
                        {
                            // both humans, they are a couple or a parent and child..
                            if (pDesc.Age == CASAgeGenderFlags.Baby) // one holding a baby
                            {
                                // A parent whose partner stands alone elsewhere takes the
                                // couple-holding-baby B half and reuses the current nameSpace
                                // without incrementing; the baby shares the same number. Without
                                // such a partner, the parent takes a hold-left-arm pose with a
                                // fresh number, which the baby shares.
                                if (ppDesc.Partner != null && simSlots.Contains(ppDesc.Partner) && slot[(int)simSlots[ppDesc.Partner]].Count == 1)
                                {
                                    results[ppDesc] = new PoseInfo(
                                            CreatePoseString("a2b_couple_simB_portraitPose_coupleHoldingBaby_y", thumbnailType), /*pose*/
                                            displacement - Slot4Displacement + kDisplacementB, /*displacement*/
                                            kRotationB, /* rotation */
                                            nameSpace
                                            );

                                    results[pDesc] = new PoseInfo(
                                            CreatePoseString("b2a_couple_simB_portraitPose_coupleHoldingBaby_baby", thumbnailType), /*pose*/
                                            ProductVersion.BaseGame,
                                            kDisplacementA, /*displacement*/
                                            kRotationA, /* rotation */
                                            nameSpace
                                            );
                                }
                                else // parent holding baby
                                {
                                    results[ppDesc] = new PoseInfo(
                                            CreatePoseString("a2b_portraitPose_holdLeftArm_y", thumbnailType), /*pose*/
                                            ProductVersion.BaseGame,
                                            displacement - kDisplacementA, /*displacement*/
                                            kRotationA, /* rotation */
                                            ++nameSpace
                                            );

                                    results[pDesc] = new PoseInfo(
                                            CreatePoseString("a2b_portraitPose_holdLeftArm_baby", thumbnailType), /*pose*/
                                            ProductVersion.BaseGame,
                                            kDisplacementA, /*displacement*/
                                            kRotationB, /* rotation */
                                            nameSpace
                                            );
                                }
                            }
                            else // holding toddler
                            {
                                // Any non-baby human second occupant is held in arms. Both halves
                                // add their offset to the slot displacement and share a fresh
                                // namespace number.
                                results[ppDesc] = new PoseInfo(
                                        CreatePoseString("a2p_portraitPose_holdInArms_x", thumbnailType), /*pose*/
                                        ProductVersion.BaseGame,
                                        displacement + kDisplacementA, /*displacement*/
                                        kRotationA, /* rotation */
                                        ++nameSpace
                                        );

                                results[pDesc] = new PoseInfo(
                                        CreatePoseString("a2p_portraitPose_holdInArms_y", thumbnailType), /*pose*/
                                        ProductVersion.BaseGame,
                                        displacement + kDisplacementB, /*displacement*/
                                        kRotationB, /* rotation */
                                        nameSpace
                                        );
                            }
                        }
                        else // human with pet
                        {
                            // Pet poses come from EP5, with the slot number in the name. An adult
                            // holding a dog in slot 0 gives a2cd_portraitPoses_holdingOne_slot1_x
                            // for the human and the same name ending in y for the pet. Cats use c,
                            // and every other species uses d.
                            string ppType = ppDesc.Child ? "c" : "a";
                            string petType = pDesc.IsCat ? "c" : "d";

                            string myPonyString = ppType + "2c" + petType + "_portraitPoses_holdingOne_slot" + (i + 1) + "_";

                            results[ppDesc] = new PoseInfo(
                                    myPonyString + "x", /*pose*/
                                    ProductVersion.EP5,
                                    Vector2.Zero, /*displacement*/
                                    0f, /* rotation */
                                    ++nameSpace
                                    );

                            results[pDesc] = new PoseInfo(
                                    myPonyString + "y", /*pose*/
                                    ProductVersion.EP5,
                                    Vector2.Zero, /*displacement*/
                                    0f, /* rotation */
                                    nameSpace
                                    );
                        }
                        break;
                    case 3:
                        // Three in a slot means a holder with two babies or two pets.
                        // pPart1.IsHuman chooses between the two-babies pose and the holding-two
                        // pet pose, whose halves end in x, y and z.
                        SimDescription pdDesc = list[0];
                        SimDescription pPart1 = list[1]; // the 2nd baby or 2nd pet, both parts will be the same type
                        SimDescription pPart2 = list[2]; // the 3rd baby or pet

                        if (pPart1.IsHuman)
                        {
                            // The holder's offset is the slot displacement plus Slot8Displacement
                            // (0.6, 0.75) plus kDisplacementA, with kRotationB.
                            results[pdDesc] = new PoseInfo(
                                    CreatePoseString("a2b_portraitPose_holdTwoBabies_y", thumbnailType), /*pose*/
                                    ProductVersion.BaseGame,
                                    displacement + Slot8Displacement + kDisplacementA, /*displacement*/
                                    kRotationB, /* rotation */
                                    ++nameSpace
                                    );

                            results[pPart1] = new PoseInfo(
                                    CreatePoseString("a2b_portraitPose_holdTwoBabies__baby1", thumbnailType), /*pose*/
                                    ProductVersion.BaseGame,
                                    kDisplacementA, /*displacement*/
                                    kRotationA, /* rotation */
                                    nameSpace
                                    );

                            results[pPart2] = new PoseInfo(
                                    CreatePoseString("a2b_portraitPose_holdTwoBabies__baby2", thumbnailType), /*pose*/
                                    ProductVersion.BaseGame,
                                    kDisplacementA, /*displacement*/
                                    kRotationA, /* rotation */
                                    nameSpace
                                    );
                        }
                        else
                        {
                            string ppType = pdDesc.Child ? "c" : "a";
                            string petType = pPart1.IsCat ? "c" : "d";

                            string myPlcString = ppType + "2c" + petType + "_portraitPoses_holdingTwo_slot" + (i + 1) + "_";

                            results[pdDesc] = new PoseInfo(
                                    myPlcString + "x", /*pose*/
                                    ProductVersion.EP5,
                                    Vector2.Zero, /*displacement*/
                                    0f, /* rotation */
                                    ++nameSpace
                                    );

                            results[pPart1] = new PoseInfo(
                                    myPlcString + "y", /*pose*/
                                    ProductVersion.EP5,
                                    Vector2.Zero, /*displacement*/
                                    0f, /* rotation */
                                    nameSpace
                                    );

                            results[pPart2] = new PoseInfo(
                                    myPlcString + "z", /*pose*/
                                    ProductVersion.EP5,
                                    Vector2.Zero, /*displacement*/
                                    0f, /* rotation */
                                    nameSpace
                                    );
                        }
                        break;
                }
            }

            // singles that are left over from the couples, children, elders, and teens
            int overflowSlot = 0;
            // Each leftover non-human takes the first empty slot counting up from 0, and adding it
            // there marks the slot taken for the next one. If the search reaches 6 while 7 is
            // occupied, it moves to 7 and stops, even though 7 is taken.
            foreach (SimDescription desc in singles)
            {
                // find a slot for it to use
                while (slot[overflowSlot].Count > 0)
                {
                    overflowSlot++;
                    if (overflowSlot == 6 && slot[7].Count > 0)
                    {
                        overflowSlot += 1;
                        break;
                    }
                }

                slot[overflowSlot].Add(desc);
                // The solo pet pose is named after the slot found.
                results[desc] = GetSoloPetPoseInfo(desc, overflowSlot, ref nameSpace);
            }

            // Horses are numbered 0, 1, 2 and so on in list order for their solo poses,
            // independent of the slot table.
            int horseOverflowSlot = 0;
            foreach (SimDescription desc in horses)
            {
                results[desc] = GetSoloPetPoseInfo(desc, horseOverflowSlot++, ref nameSpace);
            }

            return results;
        }
        #endregion

        #region household and special case thumbnail generation

        /* fill in a table in the form DescriptionToPoseStringHash with sim pose information for a group of sims */
        static Hashtable GetSimPosesForPromThumbnnail(List<SimDescription> sims)
        {
            // Delegates to PromSituation: two sims get a couple pose, and any other count poses
            // sims[0] alone, so the list must not be empty. PreparePromSimsForThumbnail calls this
            // only with at least one sim.
            Hashtable results = new Hashtable();

            if (sims.Count == 2)
            {
                PromSituation.SetPosesForCouple(results, sims[0], sims[1]);
            }
            else
            {
                PromSituation.SetPosesForSolo(results, sims[0]);
            }

            return results;
        }

        static Hashtable GetSimPosesForPhotoBoothThumbnnail(List<SimDescription> sims)
        {
            // Same rule as the prom table, with poses from PhotoBooth.
            Hashtable results = new Hashtable();

            if (sims.Count == 2)
            {
                PhotoBooth.SetPosesForCouple(results, sims[0], sims[1]);
            }
            else
            {
                PhotoBooth.SetPosesForSolo(results, sims[0]);
            }

            return results;
        }

        static Hashtable GetSimPosesForSelfPhotoThumbnnail(List<SimDescription> sims, IPhoneSmart phone)
        {
            // Poses come from the phone; with a null phone the table stays empty.
            Hashtable results = new Hashtable();

            if (phone != null)
            {
                if (sims.Count == 2)
                {
                    phone.SetPosesForCouple(results, sims[0], sims[1]);
                }
                else
                {
                    phone.SetPosesForSolo(results, sims[0]);
                }
            }
            return results;
        }

        static Hashtable GetSimPosesForEquestrianThumbnail(SimDescription[] sims)
        {
            // Both halves share namespace 1. The horse must be at index 0 and the rider at index
            // 1, the order PrepareEquestrianRaceSimsForThumbnail builds. Any other length gives an
            // empty table.
            Hashtable results = new Hashtable();
            if (sims.Length == 2) // first sim is a horse
            {
                results[sims[0]] = new PoseInfo("ah2a_equestrianCompetition_pose_x", ProductVersion.EP5, Vector2.Zero, 0f, 1);
                results[sims[1]] = new PoseInfo("ah2a_equestrianCompetition_pose_y", ProductVersion.EP5, Vector2.Zero, 0f, 1);
            }
            return results;
        }

        static Hashtable GetSimPosesForServoBotPhotoThumbnnail(SimDescription[] sims)
        {
            Hashtable results = new Hashtable();
            // sims[0] gets an arena pose only while the competition panel is showing; the
            // competition type picks the pose, and unknown types use the battle pose. Otherwise
            // the table is empty, and BuildSimsForPoses builds the model without adding it to the
            // thumbnail.
            IBotCompetitionInteractionInstance competitionInstance = Sims3.Gameplay.UI.Responder.Instance.HudModel.GetCurrentBotCompetitionInteraction();

            if (competitionInstance != null && competitionInstance.ShouldShowCompetitionPanel)
            {
                switch(competitionInstance.BotCompetitionType)
                {
                    case (int)ServoBotArenaDefinition.BotCompetition.Battle:
                        results[sims[0]] = new PoseInfo("a_servobotArena_pose_battle_x", ProductVersion.EP11, Vector2.Zero, 0f, 0);
                        break;
                    case (int)ServoBotArenaDefinition.BotCompetition.Build:
                        results[sims[0]] = new PoseInfo("a_servobotArena_pose_building_x", ProductVersion.EP11, Vector2.Zero, 0f, 0);
                        break;
                    case (int)ServoBotArenaDefinition.BotCompetition.Talent:
                        results[sims[0]] = new PoseInfo("a_servobotArena_pose_acting_x", ProductVersion.EP11, Vector2.Zero, 0f, 0);
                        break;
                    default:
                        results[sims[0]] = new PoseInfo("a_servobotArena_pose_battle_x", ProductVersion.EP11, Vector2.Zero, 0f, 0);
                        break;
                }
            }
            return results;
        }


        /// <summary>
        /// Flags a household so its next CAS household thumbnail builds with CacheAtlases on.
        /// PrepareCASHouseholdForThumbnail uses the flag and clears it. A household is listed at
        /// most once.
        /// </summary>
        public static void CacheSimAtlasesForHousehold(Household household)
        {
            if (sHouseholdsToCacheAtlases.Contains(household) == false)
            {
                sHouseholdsToCacheAtlases.Add(household);
            }
        }

        /// <summary>
        /// Households waiting for an atlas-caching build; the only code here that removes entries
        /// is PrepareCASHouseholdForThumbnail.
        /// </summary>
        private static List<Household> sHouseholdsToCacheAtlases = new List<Household>();

        /// <summary>
        /// Gives ThumbnailManager a posed model for each household member, picks the portrait
        /// camera, and always returns true. Special households other than future-descendant ones
        /// return at once with nothing added.
        /// </summary>
        static bool PrepareCASHouseholdForThumbnail(Household household)
        {
            if (household.IsSpecialHousehold && household.IsFutureDescendantHousehold == false)
            {
                return true;
            }

            int simCount = (household.AllSimDescriptions != null) ? household.AllSimDescriptions.Count : 0;

            bool cacheAtlases = sHouseholdsToCacheAtlases.Contains(household);

            if (simCount != 0)
            {
                // Builder n is reused for the n-th sim that has an Everyday outfit. A sim without
                // that outfit uses no builder. A sim without a pose still uses one but adds
                // nothing to the manager.
                Hashtable poses = GetSimPosesForCASHouseholdThumbnail(household.AllSimDescriptions, ThumbnailType.kHousehold);
                int numSims = 0;
                List<SimDescription> tmpList = new List<SimDescription>(household.AllSimDescriptions);
                foreach (SimDescription description in tmpList)
                {
                    SimOutfit simOutfit = null;
                    simOutfit = description.GetOutfit(OutfitCategories.Everyday, 0);
                    if (simOutfit != null)
                    {
                        uint modelHandle = 0;

                        if (sBuilders.Count <= numSims)
                        {
                            sBuilders.Add(new SimBuilder());
                        }
                        SimBuilder simBuilder = (SimBuilder)sBuilders[numSims];
                        simBuilder.Clear();
                        simBuilder.UseCompression = true;
                        simBuilder.TextureSize = 512; // small since only so many will fit in the portrait
                        simBuilder.WaitForTextures = true;

                        if (cacheAtlases)
                        {
                            simBuilder.CacheAtlases = true;
                        }

                        OutfitUtils.SetOutfit(simBuilder, simOutfit, null);
                        simBuilder.BuildModel(0, kSimModelBuilderMaxIterationCount);

                        modelHandle = simBuilder.ModelHandle;
                        if (poses.ContainsKey(description))
                        {
                            PoseInfo poseInfo = (PoseInfo)poses[description];

                            // The manager receives a fixed sequence per sim: model, rig, pose,
                            // displacement, rotation, namespace, occult state, builder. The pose's
                            // y offset is sent as the z axis, with 0 for height.
                            ThumbnailManager.AddModel(modelHandle);
                            ThumbnailManager.AddRig(simOutfit.RigKey);
                            ThumbnailManager.AddPose(poseInfo.mPose, poseInfo.mProductVersion);
                            ThumbnailManager.AddDisplacement(poseInfo.mDisplacement.x, 0f, poseInfo.mDisplacement.y);
                            ThumbnailManager.AddRotation(poseInfo.mRotation);
                            ThumbnailManager.AddNameSpace(poseInfo.mNameSpace);

                            // Each sim gets one occult state, ghosts first: death style d becomes
                            // (d & 0xFFFF) | kGhost. Vampire and genie also match on
                            // SupernaturalData's occult type, werewolf matches only on it, and
                            // alien is checked last.
                            uint occultState = 0;
                            if (description.DeathStyle != SimDescription.DeathType.None)
                            {
                                occultState = (uint)description.DeathStyle & (uint)OccultThumbnail.kSubtypeMask;
                                occultState |= (uint)OccultThumbnail.kGhost;
                            }
                            else if (description.IsVampire || (description.SupernaturalData != null && description.SupernaturalData.OccultType == OccultTypes.Vampire))
                            {
                                occultState = (uint)OccultThumbnail.kVampire;
                            }
                            else if (description.IsGenie || (description.SupernaturalData != null && description.SupernaturalData.OccultType == OccultTypes.Genie))
                            {
                                occultState = (uint)OccultThumbnail.kGenie;
                            }
                            else if (description.SupernaturalData != null && description.SupernaturalData.OccultType == OccultTypes.Werewolf)
                            {
                                occultState = (uint)OccultThumbnail.kWerewolf;
                            }
                            else if (description.IsAlien)
                            {
                                occultState = (uint)OccultThumbnail.kAlien;
                            }

                            ThumbnailManager.AddOccultState(occultState);
                            ThumbnailManager.AddSimBuilder(simBuilder.SimBuilderHandle);
                        }
                        ++numSims;
                    }
                }

                // Default portrait camera. With EP5 installed and pets among the current members,
                // the camera is chosen by how many humans count under HumanNoTeenTrait. Counts 1
                // to 6 each have their own camera, and any other count gets a separate one.
                uint cameraId = 66267653u;
                bool hasPets = Sims3.SimIFace.GameUtils.IsInstalled(ProductVersion.EP5);

                if (hasPets)
                {
                    if (household.CurrentMembers.PetSimDescriptionList.Count > 0)
                    {
                        int numHumans = household.CurrentMembers.GetSimDescriptionsOfType(CASAGSAvailabilityFlags.HumanNoTeenTrait).Count;
                        switch (numHumans)
                        {
                            case 6:
                                cameraId = 3005922744u;
                                break;
                            case 5:
                                cameraId = 3005922747u;
                                break;
                            case 4:
                                cameraId = 3005922746u;
                                break;
                            case 3:
                                cameraId = 3005922749u;
                                break;
                            case 2:
                                cameraId = 3005922748u;
                                break;
                            case 1:
                                cameraId = 3005922751u;
                                break;
                            default:
                                cameraId = 3046518966u;
                                break;
                        }
                    }
                }

                ThumbnailManager.SetHouseholdCamera(cameraId);
            }

            // The atlas request is used once. The household is removed from the list, and
            // CacheAtlases is reset on every pooled builder, because later thumbnails reuse the
            // same builders.
            if (cacheAtlases)
            {
                sHouseholdsToCacheAtlases.Remove(household);

                if (sBuilders.Count > 0)
                {
                    foreach (SimBuilder builder in sBuilders)
                    {
                        builder.CacheAtlases = false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the household by id with a linear scan of Household.sHouseholdList; an unknown id
        /// returns false.
        /// </summary>
        static bool PrepareHouseholdForThumbnail(ulong householdId)
        {
            Household household = null;
            foreach (Household familyMember in Household.sHouseholdList)
            {
                if (familyMember.HouseholdId == householdId)
                {
                    household = familyMember;
                    break;
                }
            }

            if (household != null)
            {
                return PrepareCASHouseholdForThumbnail(household);
            }

            return false;
        }

        /// <summary>
        /// Collects the one or two Sims whose object ids match. When the second is found, the two
        /// descriptions are made each other's partner through SetPartner before the pose table is
        /// built. Returns true even when neither sim was found; in that case nothing is set up.
        /// </summary>
        static bool PreparePromSimsForThumbnail(ulong sim1, ulong sim2)
        {
            List<SimDescription> sims = new List<SimDescription>();

            foreach (Sim sim in Queries.GetObjects<Sim>())
            {
                if (sim.ObjectId.mValue == sim1 || sim.ObjectId.mValue == sim2)
                {
                    if (sims.Count == 1)
                    {
                        foreach (SimDescription theSim in sims)
                        {
                            theSim.SetPartner(sim.SimDescription);
                            sim.SimDescription.SetPartner(theSim);
                        }
                    }

                    sims.Add(sim.SimDescription);
                }
            }

            if (sims.Count > 0)
            {
                List<SimDescription> tmpList = new List<SimDescription>(sims);
                Hashtable poses = GetSimPosesForPromThumbnnail(sims);

                // this takes care of building the text strings and matching the
                // builders created with the appropriate partname strings from the current outfits
                BuildSimsForPoses(tmpList, poses);

                // Backdrop and camera are set after every sim has been added.
                PromSituation.SetBackdrop();

                ThumbnailManager.SetHouseholdCamera(1477828151u);
            }
            return true;
        }

        /// <summary>
        /// Builds a greeting-card photo for the sims an ITakesGreetingCardPhoto object supplies. It
        /// uses the household layout in greeting-card mode and the sims' current outfits. Returns
        /// false only when the object offers no sims. An object of another type returns true with
        /// nothing set up.
        /// </summary>
        static bool PrepareThumbnailForSimsUsingObject(ulong gameObjectId)
        {
            ITakesGreetingCardPhoto takesGreetingCardPhoto = GameObject.GetObject(new ObjectGuid(gameObjectId)) as ITakesGreetingCardPhoto;
            if (takesGreetingCardPhoto != null)
            {
                List<Sim> sims = takesGreetingCardPhoto.SimsForPhoto();
                // you want a sim or fail
                if (sims.Count == 0)
                {
                    return false;
                }

                List<SimDescription> simDescriptionsInPicture = new List<SimDescription>();

                // Null entries are dropped. Each remaining sim needs a CreatedSim, which is read
                // below for its current outfit.
                foreach (Sim sim in sims)
                {
                    if (sim != null)
                    {
                        simDescriptionsInPicture.Add(sim.SimDescription);
                    }
                }

                // This takes care of filling in the table with poses
                Hashtable poses = GetSimPosesForCASHouseholdThumbnail(simDescriptionsInPicture, ThumbnailType.kGreetingCard);

                int numSims = 0;
                foreach (SimDescription description in simDescriptionsInPicture)
                {
                    SimOutfit simOutfit = null;

                    // We're getting the current outfit instead of the everyday to make sure that
                    // things like the Christmas Holiday outfit get into the greeting card
                    simOutfit = description.CreatedSim.CurrentOutfit;
                    if (simOutfit != null)
                    {
                        uint modelHandle = 0;

                        if (sBuilders.Count <= numSims)
                        {
                            sBuilders.Add(new SimBuilder());
                        }
                        SimBuilder simBuilder = (SimBuilder)sBuilders[numSims];
                        simBuilder.Clear();
                        simBuilder.UseCompression = true;
                        simBuilder.TextureSize = 512; // small since only so many will fit in the portrait
                        simBuilder.WaitForTextures = true;

                        OutfitUtils.SetOutfit(simBuilder, simOutfit, null);
                        simBuilder.BuildModel(0, kSimModelBuilderMaxIterationCount);

                        modelHandle = simBuilder.ModelHandle;
                        if (poses.ContainsKey(description))
                        {
                            PoseInfo poseInfo = (PoseInfo)poses[description];

                            ThumbnailManager.AddModel(modelHandle);
                            ThumbnailManager.AddRig(simOutfit.RigKey);
                            ThumbnailManager.AddPose(poseInfo.mPose, poseInfo.mProductVersion);
                            ThumbnailManager.AddDisplacement(poseInfo.mDisplacement.x, 0f, poseInfo.mDisplacement.y);
                            ThumbnailManager.AddRotation(poseInfo.mRotation);
                            ThumbnailManager.AddNameSpace(poseInfo.mNameSpace);

                            // This path checks only ghost, vampire and alien states.
                            uint occultState = 0;
                            if (description.DeathStyle != SimDescription.DeathType.None)
                            {
                                occultState = (uint)description.DeathStyle & (uint)OccultThumbnail.kSubtypeMask;
                                occultState |= (uint)OccultThumbnail.kGhost;
                            }
                            else if (description.IsVampire)
                            {
                                occultState = (uint)OccultThumbnail.kVampire;
                            }
                            else if (description.IsAlien)
                            {
                                occultState = (uint)OccultThumbnail.kAlien;
                            }

                            ThumbnailManager.AddOccultState(occultState);
                            ThumbnailManager.AddSimBuilder(simBuilder.SimBuilderHandle);
                        }
                        ++numSims;
                    }
                }

                // The backdrop associated with this greeting card type also must be set
                Vector3 backdropOffset = Vector3.Zero;
                IGameObject tmpObj = null;
                // The backdrop object is created out of the world only long enough to be
                // registered as the scene object. The finally block destroys it even if
                // registration throws. A zero displacement is pushed just before it.
                try
                {
                    tmpObj = GlobalFunctions.CreateObjectOutOfWorld(takesGreetingCardPhoto.BackdropName, takesGreetingCardPhoto.BackdropProductVersion);
                    ThumbnailManager.AddDisplacement(backdropOffset.x, backdropOffset.y, backdropOffset.z);
                    ThumbnailManager.SetSceneObject(tmpObj.ObjectId);
                }
                finally
                {
                    if (tmpObj != null)
                    {
                        tmpObj.Destroy();
                    }
                }

                ThumbnailManager.SetHouseholdCamera(667025266u);
            }

            return true;
        }

        /// <summary>
        /// Shared builder loop for the prom, equestrian and arena pictures. Each description's
        /// CreatedSim current outfit is built on the pooled builder with the same index, and only
        /// sims that have an entry in poses are handed to ThumbnailManager. Occult priority is
        /// ghost, vampire, genie, werewolf, then alien.
        /// </summary>
        static void BuildSimsForPoses(List<SimDescription> descriptions, Hashtable poses)
        {
            int numSims = 0;
            foreach (SimDescription description in descriptions)
            {
                SimOutfit simOutfit = null;

                simOutfit = description.CreatedSim.CurrentOutfit;
                if (simOutfit != null)
                {
                    uint modelHandle = 0;

                    if (sBuilders.Count <= numSims)
                    {
                        sBuilders.Add(new SimBuilder());
                    }
                    SimBuilder simBuilder = (SimBuilder)sBuilders[numSims];
                    simBuilder.Clear();
                    simBuilder.UseCompression = true;
                    simBuilder.TextureSize = 512; // small since only so many will fit in the portrait
                    simBuilder.WaitForTextures = true;

                    OutfitUtils.SetOutfit(simBuilder, simOutfit, null);
                    simBuilder.BuildModel(0, kSimModelBuilderMaxIterationCount);

                    modelHandle = simBuilder.ModelHandle;
                    if (poses.ContainsKey(description))
                    {
                        PoseInfo poseInfo = (PoseInfo)poses[description];
                        ThumbnailManager.AddModel(modelHandle);
                        ThumbnailManager.AddRig(simOutfit.RigKey);
                        ThumbnailManager.AddPose(poseInfo.mPose, poseInfo.mProductVersion);
                        ThumbnailManager.AddDisplacement(poseInfo.mDisplacement.x, 0f, poseInfo.mDisplacement.y);
                        ThumbnailManager.AddRotation(poseInfo.mRotation);
                        ThumbnailManager.AddNameSpace(poseInfo.mNameSpace);

                        uint occultState = 0;
                        if (description.DeathStyle != SimDescription.DeathType.None)
                        {
                            occultState = (uint)description.DeathStyle & (uint)OccultThumbnail.kSubtypeMask;
                            occultState |= (uint)OccultThumbnail.kGhost;
                        }
                        else if (description.IsVampire)
                        {
                            occultState = (uint)OccultThumbnail.kVampire;
                        }
                        else if (description.IsGenie)
                        {
                            occultState = (uint)OccultThumbnail.kGenie;
                        }
                        else if (description.IsWerewolf)
                        {
                            occultState = (uint)OccultThumbnail.kWerewolf;
                        }
                        else if (description.IsAlien)
                        {
                            occultState = (uint)OccultThumbnail.kAlien;
                        }

                        ThumbnailManager.AddOccultState(occultState);
                        ThumbnailManager.AddSimBuilder(simBuilder.SimBuilderHandle);
                    }
                    ++numSims;
                }
            }
        }

        /// <summary>
        /// Requires sim1 to be a horse and sim2 a human and returns false otherwise, since the
        /// equestrian pose table expects the horse at index 0.
        /// </summary>
        static bool PrepareEquestrianRaceSimsForThumbnail(ulong sim1, ulong sim2)
        {
            SimDescription[] sims = new SimDescription[2];
            Sim sim = GameObject.GetObject(new ObjectGuid(sim1)) as Sim;
            if (sim != null && sim.IsHorse)
            {
                sims[0] = sim.SimDescription;
            }
            else
            {
                return false;
            }
            sim = GameObject.GetObject(new ObjectGuid(sim2)) as Sim;
            if (sim != null && sim.IsHuman)
            {
                sims[1] = sim.SimDescription;
            }
            else
            {
                return false;
            }

            Hashtable poses = GetSimPosesForEquestrianThumbnail(sims);

            List<SimDescription> tmpList = new List<SimDescription>(sims);
            BuildSimsForPoses(tmpList, poses);

            Vector3 backdropOffset = new Vector3();
            backdropOffset.x = 0;
            backdropOffset.y = 0;
            backdropOffset.z = 0;

            IGameObject tmpObj = GlobalFunctions.CreateObjectOutOfWorld("BackdropEquestrianCenter", ProductVersion.EP5);
            ThumbnailManager.AddDisplacement(backdropOffset.x, backdropOffset.y, backdropOffset.z);
            // 0.785398185 radians is a quarter of pi, 45 degrees. The backdrop object is destroyed
            // right after it is set as the scene object.
            ThumbnailManager.AddRotation(0.785398185f);
            ThumbnailManager.SetSceneObject(tmpObj.ObjectId);
            tmpObj.Destroy();

            ThumbnailManager.SetHouseholdCamera(ResourceUtils.HashString32("equestrianPicture"));

            return true;
        }

        /// <summary>
        /// Single-sim picture for the ServoBot arena; it fails only when the object is not a Sim.
        /// With no competition panel showing, no pose is added, but the backdrop and camera still
        /// are.
        /// </summary>
        static bool PrepareServoBotArenaSimsForThumbnail(ulong sim1)
        {
            SimDescription[] sims = new SimDescription[1];
            Sim sim = GameObject.GetObject(new ObjectGuid(sim1)) as Sim;
            if (sim != null)
            {
                sims[0] = sim.SimDescription;
            }
            else
            {
                return false;
            }

            Hashtable poses = GetSimPosesForServoBotPhotoThumbnnail(sims);

            List<SimDescription> tmpList = new List<SimDescription>(sims);
            BuildSimsForPoses(tmpList, poses);

            Vector3 backdropOffset = new Vector3();
            backdropOffset.x = 0;
            backdropOffset.y = 0;
            backdropOffset.z = 0;

            IGameObject tmpObj = GlobalFunctions.CreateObjectOutOfWorld("accessoryBackdropServobot", ProductVersion.EP11);
            ThumbnailManager.AddDisplacement(backdropOffset.x, backdropOffset.y, backdropOffset.z);
            ThumbnailManager.AddRotation(0.785398185f);
            ThumbnailManager.SetSceneObject(tmpObj.ObjectId);
            tmpObj.Destroy();

            ThumbnailManager.SetHouseholdCamera(2287967894);


            return true;
        }

        /// <summary>
        /// Scans all Sims for the one or two matching ids and always returns true. The builder loop
        /// matches BuildSimsForPoses, including occult priority.
        /// </summary>
        static bool PreparePhotoBoothSimsForThumbnail(ulong sim1, ulong sim2)
        {
            List<SimDescription> sims = new List<SimDescription>();

            foreach (Sim sim in Queries.GetObjects<Sim>())
            {
                if (sim.ObjectId.mValue == sim1 || sim.ObjectId.mValue == sim2)
                {
                    sims.Add(sim.SimDescription);
                }
            }

            if (sims.Count > 0)
            {
                Hashtable poses = GetSimPosesForPhotoBoothThumbnnail(sims);

                int numSims = 0;
                List<SimDescription> tmpList = new List<SimDescription>(sims);
                foreach (SimDescription description in tmpList)
                {
                    SimOutfit simOutfit = null;

                    // We're getting the current outfit instead of the everyday to make sure that
                    // things like the Christmas Holiday outfit get into the picture
                    simOutfit = description.CreatedSim.CurrentOutfit;
                    if (simOutfit != null)
                    {
                        uint modelHandle = 0;

                        if (sBuilders.Count <= numSims)
                        {
                            sBuilders.Add(new SimBuilder());
                        }
                        SimBuilder simBuilder = (SimBuilder)sBuilders[numSims];
                        simBuilder.Clear();
                        simBuilder.UseCompression = true;
                        simBuilder.TextureSize = 512; // small since only so many will fit in the portrait
                        simBuilder.WaitForTextures = true;

                        OutfitUtils.SetOutfit(simBuilder, simOutfit, null);
                        simBuilder.BuildModel(0, kSimModelBuilderMaxIterationCount);

                        modelHandle = simBuilder.ModelHandle;
                        if (poses.ContainsKey(description))
                        {
                            PoseInfo poseInfo = (PoseInfo)poses[description];

                            ThumbnailManager.AddModel(modelHandle);
                            ThumbnailManager.AddRig(simOutfit.RigKey);
                            ThumbnailManager.AddPose(poseInfo.mPose, poseInfo.mProductVersion);
                            ThumbnailManager.AddDisplacement(poseInfo.mDisplacement.x, 0f, poseInfo.mDisplacement.y);
                            ThumbnailManager.AddRotation(poseInfo.mRotation);
                            ThumbnailManager.AddNameSpace(poseInfo.mNameSpace);

                            uint occultState = 0;
                            if (description.DeathStyle != SimDescription.DeathType.None)
                            {
                                occultState = (uint)description.DeathStyle & (uint)OccultThumbnail.kSubtypeMask;
                                occultState |= (uint)OccultThumbnail.kGhost;
                            }
                            else if (description.IsVampire)
                            {
                                occultState = (uint)OccultThumbnail.kVampire;
                            }
                            else if (description.IsGenie)
                            {
                                occultState = (uint)OccultThumbnail.kGenie;
                            }
                            else if (description.IsWerewolf)
                            {
                                occultState = (uint)OccultThumbnail.kWerewolf;
                            }
                            else if (description.IsAlien)
                            {
                                occultState = (uint)OccultThumbnail.kAlien;
                            }

                            ThumbnailManager.AddOccultState(occultState);
                            ThumbnailManager.AddSimBuilder(simBuilder.SimBuilderHandle);
                        }
                        ++numSims;
                    }
                }

                // Backdrop and camera come after the sims.
                PhotoBooth.SetBackdrop();

                ThumbnailManager.SetHouseholdCamera(ResourceUtils.HashString32("photoboothPicture"));
            }
            else
            {
                // without sims, still set the backdrop and the camera properly
                PhotoBooth.SetBackdrop();
                ThumbnailManager.SetHouseholdCamera(ResourceUtils.HashString32("photoboothPicture"));
            }

            return true;
        }

        /// <summary>
        /// sim1 must be a Sim; sim2 is optional. The phone comes from the first sim's inventory
        /// unless its PhotoPoseIndex is -1. In that case the second sim's phone is used if there is
        /// one, without the index check. No phone means false.
        /// </summary>
        static bool PrepareSelfPhotoSimsForThumbnail(ulong sim1, ulong sim2)
        {
            List<SimDescription> sims = new List<SimDescription>();


            Sim sim = GameObject.GetObject(new ObjectGuid(sim1)) as Sim;
            if (sim != null)
            {
                sims.Add(sim.SimDescription);
            }
            else
            {
                return false;
            }

            sim = GameObject.GetObject(new ObjectGuid(sim2)) as Sim;
            if (sim != null)
            {
                sims.Add(sim.SimDescription);
            }

            
            IPhoneSmart phone = null;

            SimDescription simD = sims[0];
            if (simD != null && simD.CreatedSim != null)
            {
                phone = simD.CreatedSim.Inventory.Find<IPhoneSmart>();
                if (phone != null && phone.PhotoPoseIndex == -1)
                {
                    phone = null;
                }
            }

            
            // The second sim is tried only when the first gave no usable phone.
            if (phone == null && sims.Count == 2)
            {
                simD = sims[1];
                if (simD != null && simD.CreatedSim != null)
                {
                    phone = simD.CreatedSim.Inventory.Find<IPhoneSmart>();
                }
            }
            if (phone == null)
            {
                return false;
            }
            
            Hashtable poses = GetSimPosesForSelfPhotoThumbnnail(sims, phone);

            int numSims = 0;
            List<SimDescription> tmpList = new List<SimDescription>(sims);
            foreach (SimDescription description in tmpList)
            {
                SimOutfit simOutfit = null;

                // We're getting the current outfit instead of the everyday to make sure that
                // things like the Christmas Holiday outfit get into the picture
                simOutfit = description.CreatedSim.CurrentOutfit;
                if (simOutfit != null)
                {
                    uint modelHandle = 0;

                    if (sBuilders.Count <= numSims)
                    {
                        sBuilders.Add(new SimBuilder());
                    }
                    SimBuilder simBuilder = (SimBuilder)sBuilders[numSims];
                    simBuilder.Clear();
                    simBuilder.UseCompression = true;
                    simBuilder.TextureSize = 512; // small since only so many will fit in the portrait
                    simBuilder.WaitForTextures = true;

                    OutfitUtils.SetOutfit(simBuilder, simOutfit, null);
                    simBuilder.BuildModel(0, kSimModelBuilderMaxIterationCount);

                    modelHandle = simBuilder.ModelHandle;
                    if (poses.ContainsKey(description))
                    {
                        PoseInfo poseInfo = (PoseInfo)poses[description];

                        ThumbnailManager.AddModel(modelHandle);
                        ThumbnailManager.AddRig(simOutfit.RigKey);
                        ThumbnailManager.AddPose(poseInfo.mPose, poseInfo.mProductVersion);
                        ThumbnailManager.AddDisplacement(poseInfo.mDisplacement.x, 0f, poseInfo.mDisplacement.y);
                        ThumbnailManager.AddRotation(poseInfo.mRotation);
                        ThumbnailManager.AddNameSpace(poseInfo.mNameSpace);

                        uint occultState = 0;
                        if (description.DeathStyle != SimDescription.DeathType.None)
                        {
                            occultState = (uint)description.DeathStyle & (uint)OccultThumbnail.kSubtypeMask;
                            occultState |= (uint)OccultThumbnail.kGhost;
                        }
                        else if (description.IsVampire)
                        {
                            occultState = (uint)OccultThumbnail.kVampire;
                        }
                        else if (description.IsGenie)
                        {
                            occultState = (uint)OccultThumbnail.kGenie;
                        }
                        else if (description.IsWerewolf)
                        {
                            occultState = (uint)OccultThumbnail.kWerewolf;
                        }
                        else if (description.IsAlien)
                        {
                            occultState = (uint)OccultThumbnail.kAlien;
                        }

                        ThumbnailManager.AddOccultState(occultState);
                        ThumbnailManager.AddSimBuilder(simBuilder.SimBuilderHandle);
                    }
                    ++numSims;
                }
            }

            // The phone sets its own backdrop; the camera is the photo booth's.
            phone.SetBackdrop();

            ThumbnailManager.SetHouseholdCamera(ResourceUtils.HashString32("photoboothPicture"));

            return true;
        }

        #endregion

        #region sculpture thumbnail preparation

        /// <summary>
        /// Registers the pose and optional uniform for a sculpture under ownerId, replacing earlier
        /// entries for that id. A null uniform leaves any existing uniform entry in place.
        /// </summary>
        public static void AddSculptureInfo(ulong ownerId, PoseInfo poseInfo, UniformInfo uniformInfo)
        {
            sSculpturePoses[ownerId] = poseInfo;
            if (uniformInfo != null)
            {
                sSculptureUniforms[ownerId] = uniformInfo;
            }
        }

        /// <summary>
        /// Drops both entries for ownerId; missing keys are skipped.
        /// </summary>
        public static void RemoveSculptureInfo(ulong ownerId)
        {
            if (sSculptureUniforms.ContainsKey(ownerId))
            {
                sSculptureUniforms.Remove(ownerId);
            }

            if (sSculpturePoses.ContainsKey(ownerId))
            {
                sSculpturePoses.Remove(ownerId);
            }
        }

        /// <summary>
        /// Keys the sculpture info by the current simulator task, runs
        /// ThumbnailManager.GenerateSculpture, then removes the info, so the entries exist only
        /// during that call. Returns whatever the manager wrote to MemoryNameGroup, which starts as
        /// kInvalidResourceKey.
        /// </summary>
        public static ResourceKey GenerateSculpture(UniformInfo uniformInfo, PoseInfo poseInfo)
        {
            ResourceKey MemoryNameGroup = ResourceKey.kInvalidResourceKey;
            ResourceKey sculptureTaskRKey = new ResourceKey(Simulator.CurrentTask.Value, 0, 0);

            AddSculptureInfo(sculptureTaskRKey.InstanceId, poseInfo, uniformInfo);
            ThumbnailManager.GenerateSculpture(sculptureTaskRKey, out MemoryNameGroup);
            RemoveSculptureInfo(sculptureTaskRKey.InstanceId);

            return MemoryNameGroup;
        }

        /// <summary>
        /// Builds the sculpture's sim on builder 0 from the uniform registered under taskKey, and
        /// returns false when no uniform is registered. The registered pose is used if there is
        /// one, else SelectSimPose with index 0. Success needs a valid outfit and a non-zero model
        /// handle. The pose is added before the build, whatever the outcome.
        /// </summary>
        static bool PrepareSculptureSimForThumbnail(ulong taskKey)
        {
            bool success = false;
            if (sSculptureUniforms.ContainsKey(taskKey))
            {
                UniformInfo uniformInfo = (UniformInfo)sSculptureUniforms[taskKey];
                SimOutfit outfit = new SimOutfit(uniformInfo.mOutfitKey), tmp;

                if (sBuilders.Count <= 0)
                {
                    sBuilders.Add(new SimBuilder());
                }
                SimBuilder simBuilder = (SimBuilder)sBuilders[0];
                simBuilder.Clear();
                simBuilder.UseCompression = true;
                simBuilder.WaitForTextures = false;

                simBuilder.Age = (CASAgeGenderFlags)outfit.AgeGenderSpecies & CASAgeGenderFlags.AgeMask; // we need mask off the species
                simBuilder.Species = (CASAgeGenderFlags)outfit.AgeGenderSpecies & CASAgeGenderFlags.SpeciesMask; // we need mask off the age
                OutfitUtils.SetOutfit(simBuilder, outfit, null);

                // A named uniform that generates successfully is applied over the base outfit.
                if (uniformInfo.mUniformName != null && OutfitUtils.TryGenerateSimOutfit(uniformInfo.mUniformName, uniformInfo.mProductVersion, out tmp))
                {
                    OutfitUtils.SetOutfit(simBuilder, tmp, null);
                }

                if (sSculpturePoses.ContainsKey(taskKey))
                {
                    PoseInfo poseInfo = (PoseInfo)sSculpturePoses[taskKey];
                    ThumbnailManager.AddPose(poseInfo.mPose, poseInfo.mProductVersion);
                }
                else
                {
                    SelectSimPose(0, (CASAgeGenderFlags)outfit.AgeGenderSpecies & CASAgeGenderFlags.AgeMask,
                                     (CASAgeGenderFlags)outfit.AgeGenderSpecies & CASAgeGenderFlags.SpeciesMask, 0, false);
                }

                simBuilder.BuildModel(0, kSimModelBuilderMaxIterationCount);

                if (outfit.IsValid && simBuilder.ModelHandle != 0)
                {
                    ThumbnailManager.AddSimBuilder(simBuilder.SimBuilderHandle);

                    ThumbnailManager.AddModel(simBuilder.ModelHandle);


                    ThumbnailManager.AddRig(outfit.RigKey);

                    success = true;
                }
            }
            return success;
        }

        #endregion

        #region CAS householding and greeting card SimBuilder support

        /// <summary>
        /// Uses the model the CAS singleton already built instead of a pooled builder. It adds that
        /// model handle, the rig for CAS's current age, gender and species, and the standing pose.
        /// </summary>
        static bool SetupForCASThumbnailUsingCASSimbuilder(ResourceKey partKey, int index, CASAgeGenderFlags ageGender, ThumbnailSize size)
        {
            CASLogic cas = CASLogic.GetSingleton();

            uint modelHandle = cas.GetModelHandle();
            ThumbnailManager.AddModel(modelHandle);

            CASAgeGenderFlags casAge = cas.GetAge();
            
            // Make sure not to override the rig of something like a toddler
            CASAgeGenderFlags ageGenderSpecies = cas.Age | cas.Gender | cas.Species;

            ResourceKey rigKey = CASUtils.GetRigKeyForAgeGenderSpecies(ageGenderSpecies);

            ThumbnailManager.AddRig(rigKey);

            SelectSimPose(kStandingPoseIndex, casAge, cas.Species, 0, false);
            return true;
        }

        /// <summary>
        /// Reduces a set of age flags to one age, checked in the order Adult, Baby, Toddler, Child,
        /// Teen, YoungAdult, Elder. Teen|YoungAdult|Adult gives Adult, and Child|Teen gives Child.
        /// No age bits gives Adult.
        /// </summary>
        static CASAgeGenderFlags GetMostAppropriateAge(CASAgeGenderFlags ageGender)
        {
            CASAgeGenderFlags age = ageGender & CASAgeGenderFlags.AgeMask;

            if (((int)age & (int)CASAgeGenderFlags.Adult) != 0)
            {
                return CASAgeGenderFlags.Adult;
            }
            else if (((int)age & (int)CASAgeGenderFlags.Baby) != 0)
            {
                return CASAgeGenderFlags.Baby;
            }
            else if (((int)age & (int)CASAgeGenderFlags.Toddler) != 0)
            {
                return CASAgeGenderFlags.Toddler;
            }
            else if (((int)age & (int)CASAgeGenderFlags.Child) != 0)
            {
                return CASAgeGenderFlags.Child;
            }
            else if (((int)age & (int)CASAgeGenderFlags.Teen) != 0)
            {
                return CASAgeGenderFlags.Teen;
            }
            else if (((int)age & (int)CASAgeGenderFlags.YoungAdult) != 0)
            {
                return CASAgeGenderFlags.YoungAdult;
            }
            else if (((int)age & (int)CASAgeGenderFlags.Elder) != 0)
            {
                return CASAgeGenderFlags.Elder;
            }
            else
            {
                return CASAgeGenderFlags.Adult; // if age fails to specify
            }
        }

        /// <summary>
        /// Male wins when both gender bits are set, and is also the result when neither is.
        /// </summary>
        static CASAgeGenderFlags GetMostAppropriateGender(CASAgeGenderFlags ageGender)
        {
            CASAgeGenderFlags gender = ageGender & CASAgeGenderFlags.GenderMask;

            if (((int)gender & (int)CASAgeGenderFlags.Male) != 0)
            {
                return CASAgeGenderFlags.Male;
            }
            else if (((int)gender & (int)CASAgeGenderFlags.Female) != 0)
            {
                return CASAgeGenderFlags.Female;
            }

            return CASAgeGenderFlags.Male; // if gender fails to specify...
        }

        /// <summary>
        /// Picks one outfit category from the masked flags in the order Hair, Everyday, Formalwear,
        /// Sleepwear, Athletic, Swimwear, Naked. Everyday|Formalwear gives Everyday, and no known
        /// bit also gives Everyday.
        /// </summary>
        static OutfitCategories GetMostAppropriateCategory(uint categoryFlag)
        {
            OutfitCategories categoryToMask = ((OutfitCategories)categoryFlag & OutfitCategories.CASBuilderCategoryMask);

            if (((int)categoryToMask & (int)OutfitCategories.Hair) != 0)
            {
                return OutfitCategories.Hair;
            }
            else if (((int)categoryToMask & (int)OutfitCategories.Everyday) != 0)
            {
                return OutfitCategories.Everyday;
            }
            else if (((int)categoryToMask & (int)OutfitCategories.Formalwear) != 0)
            {
                return OutfitCategories.Formalwear;
            }
            else if (((int)categoryToMask & (int)OutfitCategories.Sleepwear) != 0)
            {
                return OutfitCategories.Sleepwear;
            }
            else if (((int)categoryToMask & (int)OutfitCategories.Athletic) != 0)
            {
                return OutfitCategories.Athletic;
            }
            else if (((int)categoryToMask & (int)OutfitCategories.Swimwear) != 0)
            {
                return OutfitCategories.Swimwear;
            }
            else if (((int)categoryToMask & (int)OutfitCategories.Naked) != 0)
            {
                return OutfitCategories.Naked;
            }
            else
            {
                return OutfitCategories.Everyday; // eh... they requested an invalid outfit piece
            }
        }

        /// <summary>
        /// Replaces the builder's full-body part with a stock part named age letter plus gender
        /// letter plus partName. An adult female with TopBra looks up afTopBra, hashed to a 64-bit
        /// instance with type 55242443u and group 0. Genders other than Male and Female, and ages
        /// outside Child through Elder, add nothing and leave the builder untouched.
        /// </summary>
        static void AddPrefixedPartToBuilder(string partName, SimBuilder builder, CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            switch (gender)
            {
                case CASAgeGenderFlags.Male:
                    partName = "m" + partName;
                    break;

                case CASAgeGenderFlags.Female:
                    partName = "f" + partName;
                    break;

                default:
                    return;
            }

            switch (age)
            {
                case CASAgeGenderFlags.Child:
                    partName = "c" + partName;
                    break;

                case CASAgeGenderFlags.Teen:
                    partName = "t" + partName;
                    break;

                case CASAgeGenderFlags.YoungAdult:
                case CASAgeGenderFlags.Adult:
                    partName = "a" + partName;
                    break;

                case CASAgeGenderFlags.Elder:
                    partName = "e" + partName;
                    break;

                default:
                    return;
            }

            builder.RemoveParts(new BodyTypes[] { BodyTypes.FullBody });

            ResourceKey styleRKey = new ResourceKey(ResourceUtils.HashString64(partName), 55242443u, 0);
            OutfitUtils.AddPartAndPreset(builder, new CASPart(styleRKey), false);
        }

        /// <summary>
        /// Builds a preview body on pooled builder 0 around one CAS resource, chosen by partKey's
        /// type id: a part, a compound face blend, a skin tone preset or a single facial blend. It
        /// normalises the age and gender flags, adds skin and base parts to frame the item, fills
        /// in missing parts, builds with 1024 textures, and registers model, builder, rig and pose.
        /// Always returns true.
        /// </summary>
        static bool SetupForCASThumbnailUsingSeparateSimbuilder(ResourceKey partKey, int index, CASAgeGenderFlags ageGender, ThumbnailSize size)
        {
            uint bodyType = 0;

            if (sBuilders.Count < 1)
            {
                sBuilders.Add(new SimBuilder());
            }
            SimBuilder simBuilder = (SimBuilder)sBuilders[0];
            simBuilder.Clear();

            simBuilder.UseCompression = true;
            simBuilder.TextureSize = 1024;
            simBuilder.WaitForTextures = true;

            // Clean up any age/gender flags
            simBuilder.Gender = GetMostAppropriateGender(ageGender);
            simBuilder.Age = GetMostAppropriateAge(ageGender);
            simBuilder.Species = (CASAgeGenderFlags)ageGender & CASAgeGenderFlags.SpeciesMask; // we need only species of the flags

            OutfitCategories outfitCategories = OutfitCategories.Naked;
            BodyTypes[] typesToRemove = null;
            bool botPart = false;
            // Default pose indexes. Face blends use kFacialBlendIndex unless they are lip or mouth
            // blends, and parts use kStandingPoseIndex unless they are chest pelt parts.
            int poseIndex = kFacialBlendIndex;
            int frontalPose = kStandingPoseIndex;

            // if it is a part, we will fill in the rest of the outfit
            if (partKey.TypeId == 55242443u)
            {
                // Keys of this type are loaded as a CASPart; its body type later steers the pose.
                CASPart casPart = new CASPart(partKey);

                bodyType = (uint)casPart.BodyType;
                botPart = OutfitUtils.IsBotPart(casPart);
                if (casPart.BodyType == BodyTypes.Parts && (int)casPart.PeltRegion == (int)ThumbnailManager.Region.Chest)
                {
                    frontalPose = kFixedPoseIndex;
                }

                // Hair and face items get a fixed skin tone at index 0.5 and the Naked category.
                // Other parts get a species-dependent skin tone and a category from the part's own
                // flags.
                if (casPart.BodyType == BodyTypes.FacialHair || casPart.BodyType == BodyTypes.Facepaint ||
                        casPart.BodyType == BodyTypes.Eyeshadow || casPart.BodyType == BodyTypes.Hair)
                {
                    simBuilder.SkinTone = new ResourceKey(16764603368953075979, 55867754u, 0);
                    simBuilder.SkinToneIndex = 0.5f;

                    outfitCategories = OutfitCategories.Naked;
                }
                else
                {
                    if (simBuilder.Species == CASAgeGenderFlags.Human)
                    {
                        simBuilder.SkinTone = new ResourceKey(5388694181538607522, 55867754u, 0);
                    }
                    else
                    {
                        simBuilder.SkinTone = new ResourceKey(3067435768076268991, 55867754u, 0);
                    }

                    outfitCategories = GetMostAppropriateCategory(casPart.CategoryFlags);
                }

                // Start cleaning up for desired age, gender and categories
                CASAgeGenderFlags simBuilderAge = GetMostAppropriateAge(ageGender);
                CASAgeGenderFlags simBuilderGender = GetMostAppropriateGender(ageGender);

                // Certain special body types get a base layer first through
                // AddPrefixedPartToBuilder. Bras and socks also get a top for females, where a
                // child gets TopNude_tank instead of TopBra.
                switch (casPart.BodyType)
                {
                    case BodyTypes.Special:
                    case BodyTypes.SpecialNecklace:
                        AddPrefixedPartToBuilder("TopShirtFitted_tank", simBuilder, simBuilderAge, simBuilderGender);
                        break;
                    case BodyTypes.SpecialPanties:
                    case BodyTypes.SpecialStocking:
                        AddPrefixedPartToBuilder("TopNude", simBuilder, simBuilderAge, simBuilderGender);
                        break;
                    case BodyTypes.SpecialBraAnri:
                    case BodyTypes.SpecialBraConstanceSelenaChai:
                    case BodyTypes.SpecialBraKristen:
                    case BodyTypes.SpecialBraNicole:
                    case BodyTypes.SpecialBraOlivia:
                    case BodyTypes.SpecialBraRachel:
                    case BodyTypes.SpecialBraSelena:
                    case BodyTypes.Socks:
                        AddPrefixedPartToBuilder("BottomBriefs", simBuilder, simBuilderAge, simBuilderGender);
                        if (simBuilderGender == CASAgeGenderFlags.Female)
                        {
                            // children don't wear a bra
                            AddPrefixedPartToBuilder(simBuilderAge == CASAgeGenderFlags.Child ? "TopNude_tank" : "TopBra", simBuilder, simBuilderAge, simBuilderGender);
                        }
                        else
                        {
                            AddPrefixedPartToBuilder("TopNude", simBuilder, simBuilderAge, simBuilderGender);
                        }
                        break;
                    default:
                        break;
                }

                // Any existing part of the same body type is removed first so the previewed part
                // replaces it.
                simBuilder.RemoveParts(new BodyTypes[] { casPart.BodyType });
                simBuilder.AddPart(casPart);

                // Body hair gets a fixed colour: (33, 34, 32) for elders and black for everyone
                // else. Other parts that have presets get one applied.
                if (BodyTypeCategoryUtils.IsTypeBodyHair(casPart.BodyType))
                {
                    if (simBuilderAge == CASAgeGenderFlags.Elder)
                    {
                        OutfitUtils.InjectBodyHairColor(simBuilder, new Color(33, 34, 32));
                    }
                    else
                    {
                        OutfitUtils.InjectBodyHairColor(simBuilder, new Color(0, 0, 0));
                    }
                }
                else if (CASUtils.PartDataNumPresets(partKey) > 0)
                {
                    // use the selected preset for the part if it has one
                    uint temp = 0;
                    // A positive index is a design preset id, which ObjectDesigner translates to a
                    // preset index; otherwise preset 0 is used.
                    if (index > 0)
                    {
                        ObjectDesigner.SetCASPart(partKey);
                        temp = ObjectDesigner.GetDesignPresetIndexFromId((uint)index);
                    }

                    OutfitUtils.ApplyPresetStringToPart(simBuilder, casPart, CASUtils.PartDataGetPreset(partKey, temp));
                }
            }
            else if (partKey.TypeId == 85848797u)
            {
                // set skin to pale for better contrast
                if (simBuilder.Species == CASAgeGenderFlags.Human)
                {
                    // Humans get the same skin tone as hair items, and other species share a
                    // single tone, both at index 0.5.
                    simBuilder.SkinTone = new ResourceKey(16764603368953075979, 55867754u, 0);
                }
                else
                {
                    simBuilder.SkinTone = new ResourceKey(3067435768076268991, 55867754u, 0);
                }

                simBuilder.SkinToneIndex = 0.5f;

                // add a fullbody nude so we can see the lip blend thumbnails, the body gets suppressed through the face otherwise
                CASPart casPart = new CASPart(new ResourceKey(0, 55242443u, 0));
                casPart.BodyType = BodyTypes.FullBody;
                simBuilder.AddPart(casPart);

                CompoundBlend faceBlend = new CompoundBlend(partKey);

                uint region = faceBlend.Region;
                // Lip and mouth blends switch the pose index to kFurBlendIndex.
                if (region == (uint)ThumbnailManager.Region.Lips || region == (uint)ThumbnailManager.Region.Mouth)
                {
                    poseIndex = kFurBlendIndex;
                }

                if (simBuilder.Species == CASAgeGenderFlags.Dog || simBuilder.Species == CASAgeGenderFlags.LittleDog)
                {
                    // Dog ears follow the blend's name: a name containing earsdown, in any letter
                    // case, gets the down-ears part.
                    bool earsUp = faceBlend.Name.ToLower().Contains("earsdown") == false;
                    simBuilder.AddPart(OutfitUtils.GetDogEarsPart(simBuilder.Age | simBuilder.Species, earsUp));
                }

                // Each blend in the compound is applied at its own amount.
                foreach (CompoundBlend.BlendInfo blendInfo in faceBlend.Blends)
                {
                    new FacialBlend(blendInfo.key);
                    simBuilder.SetFacialBlend(blendInfo.key, blendInfo.amount);
                }
            }
            else if (partKey.TypeId == 1919433749u)
            {
                // A skin tone preset sets both the tone key and its index.
                SkinTonePreset tonePreset = CASUtils.GetSkinTonePreset(partKey);

                simBuilder.SkinTone = tonePreset.skinToneResourceKey;
                simBuilder.SkinToneIndex = tonePreset.amount;
            }
            else if (partKey.TypeId == 2480425025u)
            {
                // A single facial blend key is applied at full strength.
                simBuilder.SetFacialBlend(partKey, 1.0f);

            }

            // Bot parts fill the rest of the outfit with AddMissingPartsBots, everything else with
            // AddMissingParts. Both use the category chosen above, which stays Naked unless a part
            // set it.
            if (botPart)
            {
                OutfitUtils.AddMissingPartsBots(simBuilder, outfitCategories, false, null, typesToRemove);
            }
            else
            {
                OutfitUtils.AddMissingParts(simBuilder, outfitCategories, false, null, false);
            }

            OutfitUtils.SetAutomaticModifiers(simBuilder);

            simBuilder.BuildModel(0, kSimModelBuilderMaxIterationCount);

            ThumbnailManager.AddModel(simBuilder.ModelHandle);
            ThumbnailManager.AddSimBuilder(simBuilder.SimBuilderHandle);

            // The rig comes from the builder's final age, gender and species.
            ResourceKey rigKey = CASUtils.GetRigKeyForAgeGenderSpecies(simBuilder.Age | simBuilder.Gender | simBuilder.Species);
            ThumbnailManager.AddRig(rigKey);

            // Face blends use poseIndex, single facial blends kFurBlendIndex, and everything else
            // frontalPose. The body type is passed along so SelectSimPose can pick a framing pose
            // for that body part.
            if (partKey.TypeId == 85848797u)
            {
                SelectSimPose(poseIndex, simBuilder.Age, simBuilder.Species, bodyType, false);
            }
            else if (partKey.TypeId == 2480425025u)
            {
                SelectSimPose(kFurBlendIndex, simBuilder.Age, simBuilder.Species, bodyType, false);
            }
            else
            {
                SelectSimPose(frontalPose, simBuilder.Age, simBuilder.Species, bodyType, false);
            }

            return true;
        }
        #endregion

        #region Sim picker support, and CASMyPickerDialog support

        // Shared
        static string GetAgeSpeciesPrefixForPose(CASAgeGenderFlags age, CASAgeGenderFlags species)
        {
            // Builds the pose-name prefix from an age letter and a species letter. Examples: adult
            // dog gives ad_, child little dog cd_, adult little dog al_, toddler human p_, and any
            // human Teen or older a_. Ages other than Baby, Toddler and Child all map to a.
            string returnValue = null;
            string speciesPrefix = "";
            switch (species)
            {
                case CASAgeGenderFlags.Horse:
                    speciesPrefix = "h";
                    break;

                case CASAgeGenderFlags.Cat:
                    speciesPrefix = "c";
                    break;

                case CASAgeGenderFlags.Dog:
                    speciesPrefix = "d";
                    break;

                case CASAgeGenderFlags.LittleDog:
                    speciesPrefix = age <= CASAgeGenderFlags.Child ? "d" : "l";
                    break;

                case CASAgeGenderFlags.Deer:
                    speciesPrefix = "b";
                    break;

                case CASAgeGenderFlags.Raccoon:
                    speciesPrefix = "r";
                    break;
            }

            switch (age)
            {
                case CASAgeGenderFlags.Baby:
                    returnValue = "b";
                    break;

                case CASAgeGenderFlags.Toddler:
                    returnValue = "p";
                    break;

                case CASAgeGenderFlags.Child:
                    returnValue = "c";
                    break;

                default:
                    returnValue = "a";
                    break;
            }

            return returnValue + speciesPrefix + "_";
        }

        // face pose or generic whole body pose
        static void SelectSimPose(int index, CASAgeGenderFlags age, CASAgeGenderFlags species, uint bodyType, bool useFixedPose)
        {
            // Adds one pose to the thumbnail. Humans (species Human or None) get a base-game clip:
            // babies stand, fixed requests get a neutral pose, indexes 256–65534 get a trait pose
            // or a random one, mood ids get a portrait, and other indexes choose by body type.
            // Other species get an EP5 pet pose by a similar rule. The age prefix is added last,
            // and a missing clip falls back to a standing or neutral pose.
            bool isHuman = (species == CASAgeGenderFlags.Human || species == CASAgeGenderFlags.None);
            if (isHuman) // select a body pose
            {
                string agePrefix = GetAgeSpeciesPrefixForPose(age, species);
                string poseName = null;

                if (age == CASAgeGenderFlags.Baby)
                {
                    poseName = "solo_thumbnailPose_standing_x";
                }
                else if (useFixedPose || index == kFixedPoseIndex) // fixed body pose, just make the poses neutral face expression pose
                {
                    if (age == CASAgeGenderFlags.Toddler) // this partition has a neutral pose at _01_ 
                    {
                        poseName = "simbin_simPose_08_neutral01_x";
                    }
                    else
                    {
                        poseName = "simbin_simPose_neural01";
                    }
                }
                else if (index >= 256 && index < 65535) // sim verb poses
                {
                    // Index 260 reads trait index 4. An empty ThumbPose falls back to a random
                    // pose.
                    poseName = SelectSimPoseForTraits(index);

                    if (string.IsNullOrEmpty(poseName))
                    {
                        poseName = SelectSimPoseForSims(agePrefix);
                    }
                }
                else // emotion poses or mini sim portraits for skin/lips/eyes/hair/make up
                {
                    switch (index)
                    {
                        case (int)MoodID.Neutral:
                            poseName = "portraitPose_neutral_x";
                            break;

                        case (int)MoodID.Happy:
                            poseName = "portraitPose_happy_x";
                            break;

                        case (int)MoodID.Sad:
                            poseName = "portraitPose_sad_x";
                            break;

                        case (int)MoodID.Angry:
                            poseName = "portraitPose_angry_x";
                            break;

                        case (int)MoodID.Stressed:
                            poseName = "portraitPose_stressed_x";
                            break;

                        case (int)MoodID.Uncomfortable:
                            poseName = "portraitPose_uncomfortable_x";
                            break;

                        default: // alternative strategy
                            // Outside the mood ids, a non-facial request with no body type gets a
                            // random pose. Feet and socks get the feet framing, eyes the eyes
                            // framing, and upper ear and comfort items a left-standing pose. Lower
                            // ear gets a right-standing pose, and anything else the plain standing
                            // pose.
                            if (index != kFacialBlendIndex && bodyType == (uint)BodyTypes.None) // e.g. MiniSims
                            {
                                poseName = SelectSimPoseForSims(agePrefix); // put in a random pose
                            }
                            else if (bodyType == (uint)BodyTypes.Feet || bodyType == (uint)BodyTypes.Socks) // e.g. Shoes
                            {
                                poseName = "solo_thumbnailPose_feet_x";
                            }
                            else if (bodyType == (uint)BodyTypes.Eyes) // e.g. Sunglasses
                            {
                                poseName = "solo_thumbnailPose_eyes_x";
                            }
                            else if (bodyType == (uint)BodyTypes.UpperEar || bodyType == (uint)BodyTypes.ComfortItem) // e.g. earrings
                            {
                                poseName = "solo_thumbnailPose_standingLeft_x";
                            }
                            else if (bodyType == (uint)BodyTypes.LowerEar) // earrings
                            {
                                poseName = "solo_thumbnailPose_standingRight_x";
                            }
                            else // e.g. Accessory
                            {
                                poseName = "solo_thumbnailPose_standing_x";
                            }
                            break;
                    }
                }

                poseName = agePrefix + poseName;
                // Example: an adult with kFixedPoseIndex asks for a_simbin_simPose_neural01; if
                // that clip does not exist, the pose becomes a_solo_thumbnailPose_standing_x.
                if (Animation.ClipExists(Animation.GetClipInstanceId(poseName)) == false)
                {
                    // if the clip doesn't exist, fall back to a stand pose we're certain exists
                    poseName = agePrefix + "solo_thumbnailPose_standing_x";
                }

                ThumbnailManager.AddPose(poseName, ProductVersion.BaseGame);
            }
            else // select another type of pose
            {
                string agePrefix = GetAgeSpeciesPrefixForPose(age, species);
                string poseName = null;

                // For pets, fixed requests get the neutral face pose. The verb range tries a trait
                // pose, then a random one. Other indexes use the mood switch, where
                // kFacialBlendIndex maps to the neutral face and kFurBlendIndex and
                // kStandingPoseIndex to a body pose.
                if (useFixedPose || index == kFixedPoseIndex)
                {
                    poseName = "petNeeds_facePose_neutral_x";
                }
                else if (index >= 256 && index < 65535) // verb poses
                {
                    poseName = SelectSimPoseForTraits(index);

                    if (string.IsNullOrEmpty(poseName))
                    {
                        poseName = SelectPetPoseForSims(species);
                    }
                }

                if (string.IsNullOrEmpty(poseName))
                {
                    switch (index)
                    {
                        case (int)MoodID.Neutral:
                        case kFacialBlendIndex:
                            poseName = "petNeeds_facePose_neutral_x";
                            break;

                        case (int)MoodID.Happy:
                            poseName = "petNeeds_facePose_happy_x";
                            break;

                        case (int)MoodID.Sad:
                        case (int)MoodID.Stressed:
                        case (int)MoodID.Uncomfortable:
                            poseName = "petNeeds_facePose_unhappy_x";
                            break;

                        case (int)MoodID.Angry:
                            poseName = "petNeeds_facePose_angry_x";
                            break;

                        case kFurBlendIndex:
                        case kStandingPoseIndex:
                            poseName = "pose_neutral_x";
                            break;

                        default:
                            poseName = SelectPetPoseForSims(species);
                            break;
                    }
                }
                poseName = agePrefix + poseName;

                // Pet clips are checked against EP5; a missing one falls back to the prefixed
                // neutral face pose.
                if (!Animation.ClipExists(poseName, ProductVersion.EP5))
                {
                    // if the clip doesn't exist, fall back to the neutral face pose
                    poseName = agePrefix + "petNeeds_facePose_neutral_x";
                }

                ThumbnailManager.AddPose(poseName, ProductVersion.EP5);
            }
        }
        
        /// <summary>
        /// Returns a random neutral body pose name. Dogs and little dogs pick the number with
        /// RandomUtil.GetInt(4) + 1, cats and horses with GetInt(3) + 1, and any other species gets
        /// the neutral face pose.
        /// </summary>
        static string SelectPetPoseForSims(CASAgeGenderFlags species)
        {
            switch (species)
            {
                case CASAgeGenderFlags.Dog:
                case CASAgeGenderFlags.LittleDog:
                    int petOffset03 = RandomUtil.GetInt(4) + 1;
                    return "simbin_simPose_neutral0" + petOffset03;

                case CASAgeGenderFlags.Cat:
                case CASAgeGenderFlags.Horse:
                    int petOffset01 = RandomUtil.GetInt(3) + 1;
                    return "simbin_simPose_neutral0" + petOffset01;

                default:
                    return "petNeeds_facePose_neutral_x";
            }
        }

        /// <summary>
        /// Returns a random body pose name. The toddler prefix p_ draws from the toddler list and
        /// every other prefix from the general list; the index is RandomUtil.GetInt(length - 1).
        /// </summary>
        static string SelectSimPoseForSims(string agePrefix)
        {
            string[] toddlerPoses = {   "simbin_simPose_01_smile01_x", 
                                          "simbin_simPose_02_smile02_x", 
                                          "simbin_simPose_04_smile04_x", 
                                          "simbin_simPose_13_smile05_x", 
                                          "simbin_simPose_16_smile08_x", 
                                          "simbin_simPose_19_smile10_x" };

            string[] nonFaceOtherPoses = {    "simbin_simPose_neural01",
                                                 "simbin_simPose_neural02",  
                                                 "simbin_simPose_neural03",
                                                 "simbin_simPose_neural04",
                                                 "simbin_simPose_smile01",
                                                 "simbin_simPose_smile03",
                                                 "simbin_simPose_smileWink",
                                                 "simbin_simPose_smileTeeth"};

            // which one depends on the age
            if (agePrefix.Equals("p_"))
            {
                return toddlerPoses[RandomUtil.GetInt(toddlerPoses.Length - 1)];
            }
            else
            {
                return nonFaceOtherPoses[RandomUtil.GetInt(nonFaceOtherPoses.Length - 1)];
            }
        }

        /// <summary>
        /// Verb indexes start at 256, so 256 is subtracted to get the trait index. Returns the
        /// trait's ThumbPose, or an empty string when no trait is found.
        /// </summary>
        static string SelectSimPoseForTraits(int index)
        {
            index -= 256;
            TraitNames name = TraitManager.GetTraitNameForIndex(index);

            Trait trait = TraitManager.GetTraitFromDictionary(name);

            string pose = "";
            if (trait != null)
            {
                pose = trait.ThumbPose;
            }

            return pose;
        }

        /// <summary>
        /// Renders a sim from an outfit key, either on pooled builder 0 or with the CAS singleton's
        /// finished model. Keys of type 3735196956u carry age and species in index and use the
        /// standing pose. Other keys take age and species from the outfit and use index as the pose
        /// index. Returns false when the model handle is zero or the CAS singleton is replaced
        /// while waiting.
        /// </summary>
        static bool SetupForSimThumbnailUsingSimBuilder(ResourceKey outfitKey, int index, int ghostIndex, bool useCasSimBuilder, ThumbnailSize size)
        {
            SimOutfit simOutfit = new SimOutfit(outfitKey);
            uint modelHandle = 0, simBuilderHandle = 0;
            CASAgeGenderFlags age, species;
            int poseIndex;

            // determine if they are passing a CAS Builder key masked with age species flags, or an object's
            // Default Outfit key which could have some wierd age flags set... 
            // assume if the type id is the CAS builder type id, the former, or assume the latter.
            if (outfitKey.TypeId == 3735196956u)
            {
                age = (CASAgeGenderFlags)index & CASAgeGenderFlags.AgeMask;
                species = (CASAgeGenderFlags)index & CASAgeGenderFlags.SpeciesMask;

                poseIndex = kStandingPoseIndex;
            }
            else
            {
                age = (CASAgeGenderFlags)simOutfit.AgeGenderSpecies & CASAgeGenderFlags.AgeMask; // we need mask off the species
                species = (CASAgeGenderFlags)simOutfit.AgeGenderSpecies & CASAgeGenderFlags.SpeciesMask; // we need mask off the age
                poseIndex = index;
            }

            CASLogic cas = CASLogic.GetSingleton();

            // if in CAS, fill in missing age/species from CAS
            if (cas.Active)
            {
                // Inside CAS, a missing age or species is filled from CAS's current values.
                if (age == CASAgeGenderFlags.None)
                {
                    age = cas.Age;
                }

                if (species == CASAgeGenderFlags.None)
                {
                    species = cas.Species;
                }
            }


            if (useCasSimBuilder == true)
            {
                // only work from a complete model
                while (cas.IsModelBuilt() == false)
                {
                    // Yields with Simulator.Sleep(0) until CAS has built its model, and gives up
                    // if the CAS singleton is replaced meanwhile.
                    if (cas != CASLogic.GetSingleton())
                    {
                        return false;
                    }
                    
                    Simulator.Sleep(0);
                }

                bool unused = false;
                // Bone deltas come from CAS's builder. On this path no builder handle is added to
                // the manager, and simBuilderHandle stays 0.
                modelHandle = cas.GetModelHandle(ref unused);
                ThumbnailManager.AddBoneDeltaFromBuilder(cas.GetSimBuilderHandle());
            }
            else
            {
                if (sBuilders.Count < 1)
                {
                    sBuilders.Add(new SimBuilder());
                }
                SimBuilder simBuilder = (SimBuilder)sBuilders[0];
                simBuilder.Clear();
                simBuilder.UseCompression = true;
                
                // Extra-large thumbnails build with 2048 textures, all other sizes with 512, and
                // textures are not waited for.
                if (size == ThumbnailSize.ExtraLarge)
                {
                    simBuilder.TextureSize = 2048;
                }
                else
                {
                    simBuilder.TextureSize = 512;
                }
                
                simBuilder.WaitForTextures = false;

                simBuilder.Age = age;
                simBuilder.Species = species;
                
                OutfitUtils.SetOutfit(simBuilder, simOutfit, null);

                // An outfit whose component value equals this constant gets its missing parts
                // filled as Naked before building.
                if (simOutfit.GetComponents() == 27021597764222976ul)
                {
                    OutfitUtils.AddMissingParts(simBuilder, OutfitCategories.Naked, false, null, false);
                }

                simBuilder.BuildModel(0, kSimModelBuilderMaxIterationCount);

                modelHandle = simBuilder.ModelHandle;
                simBuilderHandle = simBuilder.SimBuilderHandle;
                ThumbnailManager.AddSimBuilder(simBuilderHandle);
            }


            // A zero handle returns false here, after the builder has already been added to the
            // manager.
            if (modelHandle == 0)
            {
                return false;
            }

            ThumbnailManager.AddModel(modelHandle);

            ResourceKey rigKey = simOutfit.RigKey;

            // Use a default rig for the age/species instead if the
            // one contained in the key seems bad
            if (rigKey.InstanceId == 0)
            {
                // A rig key with instance 0 is replaced by the default rig for the age and
                // species.
                rigKey = CASUtils.GetRigKeyForAgeGenderSpecies(age | species);
            }

            ThumbnailManager.AddRig(rigKey);

            // CAS models and the save-sim-face cheat both force the neutral fixed pose.
            bool useFixedPose = useCasSimBuilder;

            if (ThumbnailManager.IsCheatSaveSimFaceEnabled())
            {
                useFixedPose = true;
            }

            SelectSimPose(poseIndex, age, species, 0, useFixedPose);

            // ghostIndex from ThumbnailManager_OnPrepareObject is index minus 5, so 1 to 26. It
            // becomes the subtype under kGhost: 5 is sent as 0x00010005.
            if (ghostIndex != -1)
            {
                ThumbnailManager.AddOccultState((uint)ghostIndex | (uint)OccultThumbnail.kGhost);
            }
            return true;
        }
        #endregion
    }
}
