// Stand-in for the engine's ThumbnailManager: the thumbnail renderer. The stand-in draws nothing; it keeps which thumbnails
// were generated or invalidated (so "exists" questions have answers), the scene set-up the gameplay hands it (models,
// rigs, poses, camera, lot view), and asks the gameplay's prepare callback before a generation, as the engine does.
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public delegate uint StartPregeneration(uint pregenTypeFlags);

    public delegate bool PrepareThumbnailObject(ObjectGuid templateId, ObjectGuid targetId, int index, uint value1, uint value2, ThumbnailSize size, uint prepareType, uint value3);

    public static class ThumbnailManager
    {
        public enum Region : uint
        {
            None = 0u,
            Chest = 1u,
            Mouth = 2u,
            Lips = 3u
        }

        public static event StartPregeneration OnStartPregeneration;
        public static event PrepareThumbnailObject OnPrepareObject;

        private static readonly HashSet<string> sGenerated = new HashSet<string>();
        private static readonly List<object> sScene = new List<object>();
        private static uint sNextImage = 1u;

        public static bool CheatSaveSimFace;
        public static uint HouseholdCamera;
        public static Vector3 LotView = Vector3.UnitZ;
        public static ObjectGuid SceneObject = ObjectGuid.InvalidObjectGuid;

        public static IList<object> SceneSetup
        {
            get { return sScene.AsReadOnly(); }
        }

        private static string Id(string kind, object a, object b)
        {
            return kind + ":" + a + ":" + b;
        }

        /// <summary>
        /// Records the id and empties the scene set-up without rendering anything, so the sizes,
        /// technique, quality and force arguments of the Generate methods change nothing in this
        /// stub, unlike the engine, which renders the thumbnails it is asked for.
        /// </summary>
        private static bool Generate(string id)
        {
            sGenerated.Add(id);
            sScene.Clear();
            return true;
        }

        private static ResourceKey NewImage(string kind)
        {
            return ResourceKey.CreatePNGKey(kind + "_" + sNextImage++, 0u);
        }

        public static uint StartPregenerating(uint typeFlags)
        {
            return OnStartPregeneration != null ? OnStartPregeneration(typeFlags) : 0u;
        }

        public static bool PrepareObject(ObjectGuid templateId, ObjectGuid targetId, int index, ThumbnailSize size, uint prepareType)
        {
            return OnPrepareObject == null || OnPrepareObject(templateId, targetId, index, 0u, 0u, size, prepareType, 0u);
        }

        public static void AddModel(uint modelHandle) { sScene.Add(modelHandle); }
        public static void AddRig(ResourceKey rig) { sScene.Add(rig); }
        public static void AddPose(string pose, ProductVersion version) { sScene.Add(pose); }
        public static void AddRotation(float rotation) { sScene.Add(rotation); }
        public static void AddNameSpace(uint nameSpace) { sScene.Add(nameSpace); }
        public static void AddOccultState(uint occultState) { sScene.Add(occultState); }
        public static void AddSimBuilder(uint simBuilder) { sScene.Add(simBuilder); }
        public static void AddBoneDeltaFromBuilder(uint simBuilder) { sScene.Add(simBuilder); }
        public static void AddDisplacement(float x, float y, float z) { sScene.Add(new Vector3(x, y, z)); }
        public static void SetSceneObject(ObjectGuid id) { SceneObject = id; }
        public static void SetHouseholdCamera(uint camera) { HouseholdCamera = camera; }
        public static void SetLotView(Vector3 view) { LotView = view; }
        public static void SetCheatSaveSimFace(bool enable) { CheatSaveSimFace = enable; }
        public static bool IsCheatSaveSimFaceEnabled() { return CheatSaveSimFace; }

        public static bool KeyExistsInDB(ThumbnailKey key)
        {
            return sGenerated.Contains(Id("Key", key.mDescKey, key.mSize)) || sGenerated.Contains(Id("Sim", key.mDescKey, key.mIndex));
        }

        public static void InvalidateThumbnail(ThumbnailKey key)
        {
            sGenerated.Remove(Id("Key", key.mDescKey, key.mSize));
        }

        public static bool GenerateHouseholdThumbnail(ulong householdId, ulong contentId, ThumbnailSizeMask sizes)
        {
            return Generate(Id("Household", householdId, contentId));
        }

        public static bool GenerateHouseholdThumbnail(ulong householdId, ulong contentId, ThumbnailSizeMask sizes, bool force)
        {
            return GenerateHouseholdThumbnail(householdId, contentId, sizes);
        }

        public static void InvalidateHouseholdThumbnail(ulong householdId, ulong contentId, ThumbnailSizeMask sizes)
        {
            sGenerated.Remove(Id("Household", householdId, contentId));
        }

        public static bool GenerateHouseholdSimThumbnail(ResourceKey outfit, ulong simId, uint index, ThumbnailSizeMask sizes, ThumbnailTechnique technique, bool force, bool highQuality, CAS.CASAgeGenderFlags ageGenderSpecies)
        {
            return Generate(Id("Sim", outfit, index));
        }

        public static void InvalidateHouseholdSimThumbnail(ResourceKey outfit, ulong simId, uint index, ThumbnailSizeMask sizes)
        {
            sGenerated.Remove(Id("Sim", outfit, index));
        }

        public static bool GenerateTravelSimThumbnail(ResourceKey outfit, ulong simId, ThumbnailSizeMask sizes, ThumbnailTechnique technique)
        {
            return Generate(Id("Sim", outfit, 0));
        }

        public static bool SaveSimFaceThumbnail(ResourceKey outfit, uint index, ThumbnailSize size, string directory, string name, string facialBlendData)
        {
            return Generate(Id("Face", outfit, name));
        }

        public static bool GenerateLotThumbnails(ulong lotId, ulong contentId, ThumbnailSizeMask sizes)
        {
            return Generate(Id("Lot", lotId, contentId));
        }

        public static bool GenerateLotThumbnailsForGroup(ulong lotId, ulong contentId, ThumbnailSizeMask sizes, uint view)
        {
            return Generate(Id("Lot", lotId, contentId));
        }

        public static void InvalidateLotThumbnails(ulong lotId, ulong contentId, ThumbnailSizeMask sizes)
        {
            sGenerated.Remove(Id("Lot", lotId, contentId));
        }

        public static void InvalidateLotThumbnailsForGroup(ulong lotId, ulong contentId, ThumbnailSizeMask sizes, uint view)
        {
            sGenerated.Remove(Id("Lot", lotId, contentId));
        }

        public static bool UpdateDirtyLotThumbnails()
        {
            sScene.Clear();
            return true;
        }

        public static bool GeneratePhotoBoothPicture(ulong simA, ulong simB, ThumbnailSizeMask sizes, out ResourceKey image)
        {
            // The returned key points to no picture in this stub; it is a new PNG key named from a
            // counter, where the engine returns the picture it rendered.
            image = NewImage("PhotoBooth");
            return Generate(Id("Image", image, simA));
        }

        public static bool StitchPhotoboothPictures(ResourceKey a, ResourceKey b, ResourceKey c, ResourceKey d, ThumbnailSizeMask sizes, out ResourceKey image)
        {
            image = NewImage("PhotoStrip");
            return Generate(Id("Image", image, a));
        }

        public static bool GeneratePromPicture(ulong simA, ulong simB, ThumbnailSizeMask sizes, out ResourceKey image)
        {
            image = NewImage("Prom");
            return Generate(Id("Image", image, simA));
        }

        public static bool GenerateThumbnailForSimsUsingObject(ulong objectId, ThumbnailSizeMask sizes, out ResourceKey image)
        {
            image = NewImage("SimsUsingObject");
            return Generate(Id("Image", image, objectId));
        }

        public static bool GenerateSculpture(ResourceKey task, out ResourceKey image)
        {
            image = NewImage("Sculpture");
            return Generate(Id("Image", image, task));
        }
    }
}
