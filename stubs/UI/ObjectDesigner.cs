// Stand-in for the engine UI's object designer (design mode): the object or CAS part being designed, the design preset stored
// for each object, and the new pattern textures handed to it.
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI
{
    public static class ObjectDesigner
    {
        private static readonly Dictionary<ObjectGuid, string> sPresets = new Dictionary<ObjectGuid, string>();
        private static readonly Dictionary<string, byte[]> sNewPatterns = new Dictionary<string, byte[]>();

        public static ObjectGuid DesignedObject { get; private set; } = ObjectGuid.InvalidObjectGuid;
        public static ResourceKey DesignedPart { get; private set; }
        public static bool IsDesigning { get; private set; }
        public static int TextureUpdates { get; private set; }

        public static void SetObject(ObjectGuid objectId)
        {
            DesignedObject = objectId;
            IsDesigning = true;
        }

        public static void SetCASPart(ResourceKey partKey)
        {
            DesignedPart = partKey;
            IsDesigning = true;
        }

        public static void EndDesigning(bool keepChanges)
        {
            if (!keepChanges)
            {
                sNewPatterns.Clear();
            }
            IsDesigning = false;
            DesignedObject = ObjectGuid.InvalidObjectGuid;
        }

        public static void SetPresetInfo(ObjectGuid objectId, string preset)
        {
            sPresets[objectId] = preset;
        }

        public static string GetObjectDesignPreset(ObjectGuid objectId)
        {
            string preset;
            return sPresets.TryGetValue(objectId, out preset) ? preset : string.Empty;
        }

        public static void ClearObjectDesignPreset(ObjectGuid objectId)
        {
            sPresets.Remove(objectId);
        }

        public static uint GetDesignPresetIndexFromId(uint id)
        {
            uint count = CASUtils.PartDataNumPresets(DesignedPart);
            return count == 0 ? 0u : id % count;
        }

        public static void SetNewPattern(string materialKey, byte[] data)
        {
            sNewPatterns[materialKey] = data;
        }

        /// <summary>
        /// Only counts calls in this stub; no texture is rebuilt from the patterns given to
        /// SetNewPattern, unlike the game's design mode.
        /// </summary>
        public static void UpdateTextures()
        {
            TextureUpdates++;
        }
    }
}
