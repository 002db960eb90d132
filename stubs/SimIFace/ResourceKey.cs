// Stand-in for the engine's ResourceKey: the (type, group, instance) id of a resource; keys made from names hash them.
using System;
using System.Globalization;

namespace Sims3.SimIFace
{
    [Serializable]
    public struct ResourceKey : IEquatable<ResourceKey>
    {
        public static readonly ResourceKey kInvalidResourceKey = new ResourceKey(0uL, 0u, 0u);

        public static readonly uint kPNGType = ResourceUtils.HashString32("ResourceType:PNG");
        public static readonly uint kOutfitType = ResourceUtils.HashString32("ResourceType:Outfit");
        public static readonly uint kUILayoutType = ResourceUtils.HashString32("ResourceType:UILayout");
        public static readonly uint kXMLType = ResourceUtils.HashString32("ResourceType:XML");
        public static readonly uint kTextureType = ResourceUtils.HashString32("ResourceType:Texture");
        public static readonly uint kRigType = ResourceUtils.HashString32("ResourceType:Rig");
        public static readonly uint kClipType = ResourceUtils.HashString32("ResourceType:Clip");

        public ulong InstanceId;
        public uint TypeId;
        public uint GroupId;

        public ResourceKey(ulong instanceId, uint typeId, uint groupId)
        {
            InstanceId = instanceId;
            TypeId = typeId;
            GroupId = groupId;
        }

        public static ResourceKey CreatePNGKey(string name, ulong groupId)
        {
            return new ResourceKey(ResourceUtils.HashString64(name), kPNGType, (uint)groupId);
        }

        public static ResourceKey CreateClipKey(string name, uint groupId)
        {
            return new ResourceKey(ResourceUtils.HashString64(name), kClipType, groupId);
        }

        public static ResourceKey CreateOutfitKey(string name, uint groupId)
        {
            return new ResourceKey(ResourceUtils.HashString64(name), kOutfitType, groupId);
        }

        public static ResourceKey CreateOutfitKeyFromProductVersion(string name, ProductVersion version)
        {
            return CreateOutfitKey(name, ResourceUtils.ProductVersionToGroupId(version));
        }

        public static ResourceKey CreateUILayoutKey(string name)
        {
            return CreateUILayoutKey(name, 0u);
        }

        public static ResourceKey CreateUILayoutKey(string name, uint groupId)
        {
            return new ResourceKey(ResourceUtils.HashString64(name), kUILayoutType, groupId);
        }

        public static ResourceKey CreateXMLKey(string name, uint groupId)
        {
            return new ResourceKey(ResourceUtils.HashString64(name), kXMLType, groupId);
        }

        public static ResourceKey CreateTextureKey(string name, uint groupId)
        {
            return new ResourceKey(ResourceUtils.HashString64(name), kTextureType, groupId);
        }

        public static ResourceKey CreateRigKey(string name, uint groupId)
        {
            return new ResourceKey(ResourceUtils.HashString64(name), kRigType, groupId);
        }

        // Reads the "type:group:instance" hex form that ToString writes.
        public static bool Parse(string text, out ResourceKey key)
        {
            key = kInvalidResourceKey;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            string[] parts = text.Trim().Split(':');
            uint type;
            uint group;
            ulong instance;
            if (parts.Length != 3
                || !uint.TryParse(Hex(parts[0]), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out type)
                || !uint.TryParse(Hex(parts[1]), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out group)
                || !ulong.TryParse(Hex(parts[2]), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out instance))
            {
                return false;
            }
            key = new ResourceKey(instance, type, group);
            return true;
        }

        public static ResourceKey Parse(string text)
        {
            ResourceKey key;
            Parse(text, out key);
            return key;
        }

        public static ResourceKey FromString(string text)
        {
            return Parse(text);
        }

        private static string Hex(string part)
        {
            part = part.Trim();
            return part.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? part.Substring(2) : part;
        }

        public static bool operator ==(ResourceKey a, ResourceKey b)
        {
            return a.InstanceId == b.InstanceId && a.TypeId == b.TypeId && a.GroupId == b.GroupId;
        }

        public static bool operator !=(ResourceKey a, ResourceKey b)
        {
            return !(a == b);
        }

        public bool Equals(ResourceKey other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is ResourceKey && this == (ResourceKey)obj;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(InstanceId, TypeId, GroupId);
        }

        public override string ToString()
        {
            return TypeId.ToString("X8") + ":" + GroupId.ToString("X8") + ":" + InstanceId.ToString("X16");
        }
    }
}
