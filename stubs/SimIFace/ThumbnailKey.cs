// Stand-in for the engine's ThumbnailKey: what a thumbnail shows (a resource or a live object), at which size and state.
using System;

namespace Sims3.SimIFace
{
    [Serializable]
    public struct ThumbnailKey : IEquatable<ThumbnailKey>
    {
        public static readonly ThumbnailKey kInvalidThumbnailKey = new ThumbnailKey(ResourceKey.kInvalidResourceKey, ThumbnailSize.Medium);

        public ResourceKey mDescKey;
        public ObjectGuid mTemplateObjectId;
        public ThumbnailSize mSize;
        public int mIndex;
        public uint mGeometryState;
        public uint mMaterialState;
        public uint mAgeGender;
        public ThumbnailCamera mCamera;

        public ThumbnailKey(ResourceKey descKey, ThumbnailSize size)
            : this(descKey, size, 0u, 0u)
        {
        }

        public ThumbnailKey(ResourceKey descKey, ThumbnailSize size, uint geometryState, uint materialState)
        {
            mDescKey = descKey;
            mTemplateObjectId = ObjectGuid.InvalidObjectGuid;
            mSize = size;
            mIndex = 0;
            mGeometryState = geometryState;
            mMaterialState = materialState;
            mAgeGender = 0u;
            mCamera = ThumbnailCamera.Default;
        }

        public ThumbnailKey(ResourceKey descKey, int index, uint geometryState, uint materialState, ThumbnailSize size)
            : this(descKey, size, geometryState, materialState)
        {
            mIndex = index;
        }

        public ThumbnailKey(ResourceKey descKey, uint bodyType, uint ageGender, ThumbnailSize size)
            : this(descKey, size, 0u, 0u)
        {
            mIndex = (int)bodyType;
            mAgeGender = ageGender;
        }

        public ThumbnailKey(CAS.SimOutfit outfit, int index, ThumbnailSize size, ThumbnailCamera camera)
            : this(outfit.Key, size, 0u, 0u)
        {
            mIndex = index;
            mCamera = camera;
            mAgeGender = (uint)outfit.AgeGenderSpecies;
        }

        public ThumbnailKey(CAS.SimOutfit outfit, int index, ThumbnailSize size, ThumbnailCamera camera, uint ageGender)
            : this(outfit, index, size, camera)
        {
            mAgeGender = ageGender;
        }

        public ThumbnailKey(ObjectGuid templateObjectId, int index, ThumbnailSize size)
            : this(ResourceKey.kInvalidResourceKey, size, 0u, 0u)
        {
            mTemplateObjectId = templateObjectId;
            mIndex = index;
        }

        public bool IsValid
        {
            get { return mDescKey != ResourceKey.kInvalidResourceKey || mTemplateObjectId.IsValid; }
        }

        public static bool operator ==(ThumbnailKey a, ThumbnailKey b)
        {
            return a.mDescKey == b.mDescKey && a.mTemplateObjectId == b.mTemplateObjectId && a.mSize == b.mSize
                && a.mIndex == b.mIndex && a.mGeometryState == b.mGeometryState && a.mMaterialState == b.mMaterialState
                && a.mAgeGender == b.mAgeGender && a.mCamera == b.mCamera;
        }

        public static bool operator !=(ThumbnailKey a, ThumbnailKey b)
        {
            return !(a == b);
        }

        public bool Equals(ThumbnailKey other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is ThumbnailKey && this == (ThumbnailKey)obj;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(mDescKey, mTemplateObjectId, mSize, mIndex, mGeometryState, mMaterialState);
        }

        public override string ToString()
        {
            return mDescKey + "/" + mTemplateObjectId + "/" + mSize + "/" + mIndex;
        }
    }
}
