/*
 * Holds the extra per-occult data kept alongside a sim in CAS. A base class records only the
 * occult type, and subclasses add fields for fairy wings, ghost death style, plant sim original
 * appearance and mermaid tail wardrobe. Create picks the right class for an occult type. Each
 * class serializes two ways: ExportContent/ImportContent write keyed properties through a property
 * stream, and Write/Read lay values out positionally in a binary stream. Every override runs the
 * base method first, so the base version and occult type come before the subclass's own version
 * and fields, and Read must consume values in exactly the order Write produced them.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Core;
using Sims3.UI.Hud;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CAS
{
    /// <summary>
    /// Base occult data; used directly for occult types that need nothing stored beyond the type
    /// itself.
    /// </summary>
    public class CASSupernaturalData : IPersistable, IExportableContent
    {
        /// <summary>
        /// Set by the constructors, or replaced by ImportContent/Read; Clone compares it against
        /// the source to decide whether any copying happens.
        /// </summary>
        protected OccultTypes mOccultType;
        /// <summary>
        /// Written first by both Write and ExportContent; the readers recognise only version 1, and
        /// any other version leaves mOccultType as it was.
        /// </summary>
        private static uint sSupernaturalVersionNumber = 1;
        //- Hashed Keys
        private const uint kDataVersion = 0xD819A00;
        /// <summary>
        /// Each subclass declares its own private kDataVersion with a different value, so every
        /// layer's version is a separate property in the property stream.
        /// </summary>
        private const uint kOccultType = 0xD819A01;

        /// <summary>
        /// Leaves the type as None; being protected, only subclasses can reach it.
        /// </summary>
        protected CASSupernaturalData()
        {
            mOccultType = OccultTypes.None;
        }

        protected CASSupernaturalData(OccultTypes type)
        {
            mOccultType = type;
        }

        public OccultTypes OccultType
        {
            get { return mOccultType; }
            set { mOccultType = value; }
        }

        /// <summary>
        /// Maps an occult type to a data instance. The nine types listed first share a plain base
        /// instance tagged with that type; Ghost, Fairy, PlantSim2, Mermaid and Robot get
        /// subclasses whose constructors set the type themselves. None and any unlisted value reach
        /// default and return null, so callers must check the result.
        /// </summary>
        public static CASSupernaturalData Create(OccultTypes occultType)
        {
            CASSupernaturalData newSupernaturalData = null;

            switch (occultType)
            {
                case OccultTypes.Vampire:
                case OccultTypes.PlantSim:
                case OccultTypes.Mummy:
                case OccultTypes.SimAlien:
                case OccultTypes.Witch:
                case OccultTypes.Werewolf:
                case OccultTypes.Unicorn:
                case OccultTypes.FrankenStein:
                case OccultTypes.FairyWithWings:
                    // nothing extra stored for these types, but occult type
                    newSupernaturalData = new CASSupernaturalData(occultType);
                    break;

                // The ghost constructor picks a random death style at once.
                case OccultTypes.Ghost:
                    newSupernaturalData = new CASGhostData();
                    break;

                // The fairy constructor randomizes wing color and wing type.
                case OccultTypes.Fairy:
                    newSupernaturalData = new CASFairyData();
                    break;

                // PlantSim2, not PlantSim, is the type that gets the class holding original skin,
                // hair and outfit data; PlantSim gets a plain base instance.
                case OccultTypes.PlantSim2:
                    newSupernaturalData = new CASPlantSimData();
                    break;

                case OccultTypes.Mermaid:
                    newSupernaturalData = new CASMermaidData();
                    break;

                case OccultTypes.Robot:
                    newSupernaturalData = new CASRobotData();
                    break;

                default:
                    break;
            }

            return newSupernaturalData;
        }

        /// <summary>
        /// Clones one set of supernatural data to another.
        /// </summary>
        /// <param name="supernaturalData">Source data.</param>
        /// <returns>True if the cloned data is the same as otherData, false if otherData isn't the right type.</returns>
        public virtual bool Clone(CASSupernaturalData supernaturalData)
        {
            // The occult type is the only base field, and it is already equal whenever this
            // returns true, so nothing needs copying here; subclass overrides call this first and
            // copy their own fields only on true.
            return (this.mOccultType == supernaturalData.OccultType);
        }

        public virtual bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // Writes the version and then the occult type as uint properties; always returns true,
            // so subclass overrides always go on to write their own fields.
            writer.WriteUint32(kDataVersion, sSupernaturalVersionNumber);
            writer.WriteUint32(kOccultType, (uint)mOccultType);

            return true;
        }

        public virtual bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            uint dataVersion;
            // If the version property is absent the default is zero, which matches no case, so the
            // import reports failure and mOccultType keeps its current value.
            reader.ReadUint32(kDataVersion,out dataVersion, (uint) 0.0);
            // Starts out as failure; only a recognised version clears it.
            bool failure = true;
            switch (dataVersion)
            {
                case 1:
                    uint occultTypeCode;
                    // Fill in all member variables
                    reader.ReadUint32(kOccultType, out occultTypeCode, (uint) 0.0);
                    // The stored code is cast straight back to the enum with no range check.
                    mOccultType = (OccultTypes)occultTypeCode;
                    failure = false;
                    break;
                default:
                    break;
            }

            // A false result makes every subclass ImportContent skip its own fields.
            return !failure;
        }

        /// <summary>
        /// Positional read that mirrors Write: a version uint, then the occult type uint. On an
        /// unknown version only the version word is consumed.
        /// </summary>
        public virtual void Read(FastStreamReader reader, IPersistReader persistReader)
        {
            uint dataVersion = reader.ReadUInt32();
            switch (dataVersion)
            {
                case 1:
                    mOccultType = (OccultTypes)reader.ReadUInt32();
                    break;
                default:
                    break;
            }
        }

        public virtual void Write(FastStreamWriter writer, IPersistWriter persistWriter)
        {
            // Base layout is version uint then type uint; subclass Write methods append their data
            // after these two words.
            writer.Write(sSupernaturalVersionNumber);
            writer.Write((uint)mOccultType);
        }
    }

    /// <summary>
    /// Fairy occult data holding wing color and wing type.
    /// </summary>
    public class CASFairyData : CASSupernaturalData
    {
        protected Vector3 mWingColor;
        protected WingTypes mWingType;

        static uint sFairyDataVersionNumber = 1;

        // Hashed Keys
        private const uint kDataVersion = 0xD819A23;
        private const uint kWingColor = 0xD819A24;
        private const uint kWingType = 0xD819A33;

        /// <summary>
        /// Wing color comes from Genetics with a fresh Random instance, and wing type is cast from
        /// RandomUtil.GetInt(5). Clone or Import replaces both values later if a source is
        /// available.
        /// </summary>
        internal CASFairyData()
            : base(OccultTypes.Fairy)
        {
            mWingColor = Genetics.GenerateRandomWingColor(RandomGen.NewRandom());
            mWingType = (WingTypes)RandomUtil.GetInt(5);
        }

        public WingTypes WingType
        {
            get { return mWingType; }
            set { mWingType = value; }
        }

        public Vector3 WingColor
        {
            get { return mWingColor; }
            set { mWingColor = value; }
        }

        /// <summary>
        /// Clones one set of supernatural data to another.
        /// </summary>
        /// <param name="supernaturalData">Source data.</param>
        /// <returns>True if the cloned data is the same as otherData, false if otherData isn't the right type.</returns>
        public override bool Clone(CASSupernaturalData supernaturalData)
        {
            // Copies wing color and wing type only when the base check finds the same occult type.
            bool result = base.Clone(supernaturalData);

            if (result)
            {
                CASFairyData otherData = supernaturalData as CASFairyData;
                mWingColor = otherData.WingColor;
                mWingType = otherData.WingType;
            }

            return result;
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool success = base.ExportContent(resKeyTable, objIdTable, writer);

            if (success)
            {
                writer.WriteUint32(kDataVersion, sFairyDataVersionNumber);
                
                // The Vector3 is flattened into a float array in x, y, z order; ImportContent
                // reads it back by index in the same order.
                float[] wingColorFloat = new float[3];
                wingColorFloat[0] = mWingColor.x;
                wingColorFloat[1] = mWingColor.y;
                wingColorFloat[2] = mWingColor.z;
                writer.WriteFloat(kWingColor, wingColorFloat);
                
                writer.WriteUint32(kWingType, (uint)mWingType);
            }

            return success;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool success = base.ImportContent(resKeyTable, objIdTable, reader);

            if (success)
            {
                uint dataVersion;
                // Reads the fairy's own version under its own key. A missing key gives zero, which
                // reaches default and turns success false even though the base fields were already
                // imported.
                reader.ReadUint32(kDataVersion,out dataVersion, (uint) 0.0);
                float[] wingColorFloat;
                uint wingTypeBits;
                switch (dataVersion)
                {
                    case 1:
                        // Fill in all member variables
                        reader.ReadFloat(kWingColor,out wingColorFloat);
                        // The components are written one at a time straight into the field.
                        mWingColor.x = wingColorFloat[0];
                        mWingColor.y = wingColorFloat[1];
                        mWingColor.z = wingColorFloat[2];

                        reader.ReadUint32(kWingType,out wingTypeBits, (uint) 0.0);
                        mWingType = (WingTypes)wingTypeBits;
                        break;

                    default:
                        success = false;
                        break;
                }
            }
            return success;
        }

        public override void Read(FastStreamReader reader, IPersistReader persistReader)
        {
            base.Read(reader, persistReader);
            // The base has already consumed its version and type words, so the next word is the
            // fairy version.
            uint dataVersion = reader.ReadUInt32();
            switch (dataVersion)
            {
                case 1:

                    mWingColor.x = reader.ReadSingle();
                    mWingColor.y = reader.ReadSingle();
                    mWingColor.z = reader.ReadSingle();
                    mWingType = (WingTypes)(int)reader.ReadUInt32();
                    break;
                default:
                    break;
            }
        }

        public override void Write(FastStreamWriter writer, IPersistWriter persistWriter)
        {
            base.Write(writer, persistWriter);
            // Layout after the base words: version, x, y, z floats, then wing type uint; Read
            // depends on exactly this order.
            writer.Write(sFairyDataVersionNumber);
            writer.Write(mWingColor.x);
            writer.Write(mWingColor.y);
            writer.Write(mWingColor.z);
            writer.Write((uint)mWingType);
        }
    }

    /// <summary>
    /// Ghost occult data holding the death style.
    /// </summary>
    public class CASGhostData : CASSupernaturalData
    {
        protected SimDescription.DeathType mDeathStyle;

        private static uint sGhostDataVersionNumber = 1;

        // Hashed Keys
        private const uint kDataVersion = 0xD819A4A;
        private const uint kDeathType = 0xD819A4B;

        internal CASGhostData() : base(OccultTypes.Ghost)
        {
            // Builds the candidate list from every DeathType value except those listed in the
            // switch below.
            List<SimDescription.DeathType> randomDeathStyles = new List<SimDescription.DeathType>();
            foreach (SimDescription.DeathType deathStyle in Enum.GetValues(typeof(SimDescription.DeathType)))
            {
                switch (deathStyle)
                {
                    // Any death style that could not occur as the first occult
                    case SimDescription.DeathType.None:
                    case SimDescription.DeathType.Thirst:
                    case SimDescription.DeathType.InvisibleSim:
                    case SimDescription.DeathType.PetOldAgeGood:
                    case SimDescription.DeathType.PetOldAgeBad:
                    case SimDescription.DeathType.Robot:
                        break;

                    default:
                        randomDeathStyles.Add(deathStyle);
                        break;
                }
            }

            // One death style is drawn from the filtered list through RandomUtil.
            mDeathStyle = RandomUtil.GetRandomObjectFromList<SimDescription.DeathType>(randomDeathStyles);
        }

        public SimDescription.DeathType DeathStyle
        {
            get { return mDeathStyle; }
            set { mDeathStyle = value; }
        }

        /// <summary>
        /// Clones one set of supernatural data to another.
        /// </summary>
        /// <param name="supernaturalData">Source data.</param>
        /// <returns>True if the cloned data is the same as otherData, false if otherData isn't the right type.</returns>
        public override bool Clone(CASSupernaturalData supernaturalData)
        {
            // The null check means a plain base instance that carries the Ghost type leaves the
            // death style unchanged, but the method still returns true.
            bool result = base.Clone(supernaturalData);

            if (result)
            {
                CASGhostData ghostData = supernaturalData as CASGhostData;

                if (ghostData != null)
                {
                    this.mDeathStyle = ghostData.DeathStyle;
                }
            }

            return result;
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool success = base.ExportContent(resKeyTable, objIdTable, writer);

            if (success)
            {
                writer.WriteUint32(kDataVersion, sGhostDataVersionNumber);
                // Goes through the DeathStyle property, which returns the same field that Write
                // stores.
                writer.WriteUint32(kDeathType, (uint)DeathStyle);
            }

            return success;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool success = base.ImportContent(resKeyTable, objIdTable, reader);

            if (success)
            {
                uint dataVersion;
                // Same pattern as the other layers: the ghost version sits under its own key, and
                // only version 1 is accepted.
                reader.ReadUint32(kDataVersion,out dataVersion, (uint) 0.0);
                uint deathTypeBits;
                switch (dataVersion)
                {
                    case 1:
                        // Fill in all member variables
                        reader.ReadUint32(kDeathType,out deathTypeBits, (uint) 0.0);
                        mDeathStyle = (SimDescription.DeathType)deathTypeBits;
                        break;
                    default:
                        success = false;
                        break;
                }
            }
            return success;
        }

        public override void Read(FastStreamReader reader, IPersistReader persistReader)
        {
            base.Read(reader, persistReader);
            uint dataVersion = reader.ReadUInt32();
            switch (dataVersion)
            {
                case 1:
                    mDeathStyle = (SimDescription.DeathType)reader.ReadUInt32();
                    break;
                default:
                    break;
            }
        }

        public override void Write(FastStreamWriter writer, IPersistWriter persistWriter)
        {
            base.Write(writer, persistWriter);
            // Layout after the base words: ghost version, then death style as uint.
            writer.Write(sGhostDataVersionNumber);
            writer.Write((uint)mDeathStyle);
        }
    }

    /// <summary>
    /// Stores a PlantSim2's original skin tone, hair style and four hair colors, together with the
    /// plant outfit key and uniform index.
    /// </summary>
    public class CASPlantSimData : CASSupernaturalData
    {
        /// <summary>
        /// Fixed at four entries; Clone, Export, Import, Read and Write all index positions 0 to 3
        /// directly.
        /// </summary>
        public Color[] OriginalHairColor = new Color[4];
        protected ResourceKey mOriginalSkinToneKey;
        /// <summary>
        /// A float index, not an integer; when imported, the fallback passed for it is 0.5.
        /// </summary>
        protected float mOriginalSkinToneIndex;
        protected ResourceKey mOriginalHairStyleKey;
            
        protected ResourceKey mPlantSimOutfitKey;
        /// <summary>
        /// Starts at 1, the same fallback that ImportContent passes for a missing uniform index.
        /// </summary>
        protected uint mUniformIndex = 1;

        private static uint sPlantSimVersionNumber = 1;

        // Hashed Keys
        private const uint kDataVersion = 0xEDDB123;
        private const uint kSkinToneKey = 0xEDDB139;
        private const uint kSkinIndex = 0xEE6907D;
        private const uint kHiarStyleKey = 0xEEBEA72;
        
        private const uint kPlantSimOutfitKey = 0xEEC1938;
        private const uint kHairColorOne = 0xEEC3B48;
        private const uint kHairColorTwo = 0xEEC3B49;
        private const uint kHairColorThree = 0xEEC3B50;
        private const uint kHairColorFour = 0xEEC3B51;
        private const uint kUniformIndex = 0xEF28868;

        internal CASPlantSimData()
            : base(OccultTypes.PlantSim2)
        {
        }

        public ResourceKey OriginalSkinToneKey
        {
            get { return mOriginalSkinToneKey; }
            set { mOriginalSkinToneKey = value; }
        }

        public float OriginalSkinToneIndex
        {
            get { return mOriginalSkinToneIndex; }
            set { mOriginalSkinToneIndex = value; }
        }

        public ResourceKey OriginalHairStyleKey
        {
            get { return mOriginalHairStyleKey; }
            set { mOriginalHairStyleKey = value; }
        }

        public ResourceKey PlantSimOutfitKey
        {
            get { return mPlantSimOutfitKey; }
            set { mPlantSimOutfitKey = value; }
        }

        public uint UniformIndex
        {
            get { return mUniformIndex; }
            set { mUniformIndex = value; }
        }

        /// <summary>
        /// Clones one set of supernatural data to another.
        /// </summary>
        /// <param name="supernaturalData">Source data.</param>
        /// <returns>True if the cloned data is the same as otherData, false if otherData isn't the right type.</returns>
        public override bool Clone(CASSupernaturalData supernaturalData)
        {
            bool result = base.Clone(supernaturalData);

            if (result)
            {
                // The null check lets a plain base instance that carries the same type return true
                // without copying anything.
                CASPlantSimData otherData = supernaturalData as CASPlantSimData;

                if (otherData != null)
                {
                    this.OriginalSkinToneKey = otherData.OriginalSkinToneKey;
                    this.OriginalSkinToneIndex = otherData.OriginalSkinToneIndex;
                    this.OriginalHairStyleKey = otherData.OriginalHairStyleKey;
                    this.PlantSimOutfitKey = otherData.PlantSimOutfitKey;

                    // Colors are copied element by element into this instance's own array, so the
                    // two instances never share an array object.
                    for (int i = 0; i < 4; ++i)
                    {
                        this.OriginalHairColor[i] = otherData.OriginalHairColor[i];
                    }

                    this.mUniformIndex = otherData.UniformIndex;
                }
            }

            return result;
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool success = base.ExportContent(resKeyTable, objIdTable, writer);

            if (success)
            {
                writer.WriteUint32(kDataVersion, sPlantSimVersionNumber);
                // Resource keys are not written directly: AddKey registers each key in resKeyTable
                // and returns an int index, which is stored; ImportContent turns it back into a
                // key with resKeyTable[index].
                writer.WriteInt32(kSkinToneKey, resKeyTable.AddKey(mOriginalSkinToneKey));
                writer.WriteFloat(kSkinIndex, this.OriginalSkinToneIndex);
                writer.WriteInt32(kHiarStyleKey, resKeyTable.AddKey(mOriginalHairStyleKey));
                writer.WriteInt32(kPlantSimOutfitKey, resKeyTable.AddKey(mPlantSimOutfitKey));

                // Each of the four colors is stored as its ARGB value cast to uint, under its own
                // key.
                writer.WriteUint32(kHairColorOne, (uint)OriginalHairColor[0].ARGB);
                writer.WriteUint32(kHairColorTwo, (uint)OriginalHairColor[1].ARGB);
                writer.WriteUint32(kHairColorThree, (uint)OriginalHairColor[2].ARGB);
                writer.WriteUint32(kHairColorFour, (uint)OriginalHairColor[3].ARGB);

                writer.WriteUint32(kUniformIndex, mUniformIndex);
            }

            return success;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool success = base.ImportContent(resKeyTable, objIdTable, reader);

            if (success)
            {
                uint dataVersion;
                reader.ReadUint32(kDataVersion,out dataVersion, (uint) 0.0);
                int skinToneResKeyIndex;
                float skinUvCoord;
                int hairStyleResKeyIndex;
                int plantSimOutfitResKeyIndex;
                uint hairColor;
                uint uniformIndex;
                switch (dataVersion)
                {
                    case 1:
                        // Fill in all member variables
                        if (reader.ReadInt32(kSkinToneKey, out skinToneResKeyIndex, -1))
                            mOriginalSkinToneKey = resKeyTable[skinToneResKeyIndex];

                        if (reader.ReadFloat(kSkinIndex, out skinUvCoord, 0.5f))
                            mOriginalSkinToneIndex = skinUvCoord;

                        if (reader.ReadInt32(kHiarStyleKey, out hairStyleResKeyIndex, -1))
                            mOriginalHairStyleKey = resKeyTable[hairStyleResKeyIndex];

                        if (reader.ReadInt32(kPlantSimOutfitKey,out plantSimOutfitResKeyIndex, -1))
                            mPlantSimOutfitKey = resKeyTable[plantSimOutfitResKeyIndex];

                        if (reader.ReadUint32(kHairColorOne,out hairColor, 0))
                            OriginalHairColor[0].ARGB = hairColor;

                        if (reader.ReadUint32(kHairColorTwo,out hairColor, 0))
                            OriginalHairColor[1].ARGB = hairColor;

                        if (reader.ReadUint32(kHairColorThree,out hairColor, 0))
                            OriginalHairColor[2].ARGB = hairColor;

                        if (reader.ReadUint32(kHairColorFour,out hairColor, 0))
                            OriginalHairColor[3].ARGB = hairColor;

                        // The uniform index is the last field and uses 1 as its fallback, matching
                        // the field initializer.
                        if (reader.ReadUint32(kUniformIndex,out uniformIndex, 1u))
                            mUniformIndex = uniformIndex;
                        break;
                    default:
                        success = false;
                        break;
                }
            }
            return success;
        }

        public override void Read(FastStreamReader reader, IPersistReader persistReader)
        {
            base.Read(reader, persistReader);
            uint dataVersion = reader.ReadUInt32();
            // In the binary stream, resource keys travel as strings: Write uses ToString and Read
            // uses ResourceKey.Parse, so a round trip depends on those two agreeing.
            string resKey;
            switch (dataVersion)
            {
                case 1:
                    resKey = reader.ReadString();
                    mOriginalSkinToneKey = ResourceKey.Parse(resKey);
                    mOriginalSkinToneIndex = reader.ReadSingle();

                    resKey = reader.ReadString();
                    mOriginalHairStyleKey = ResourceKey.Parse(resKey);

                    resKey = reader.ReadString();
                    mPlantSimOutfitKey = ResourceKey.Parse(resKey);

                    OriginalHairColor[0].ARGB = reader.ReadUInt32();
                    OriginalHairColor[1].ARGB = reader.ReadUInt32();
                    OriginalHairColor[2].ARGB = reader.ReadUInt32();
                    OriginalHairColor[3].ARGB = reader.ReadUInt32();
                    
                    mUniformIndex = reader.ReadUInt32();
                    break;
                default:
                    break;
            }
        }

        public override void Write(FastStreamWriter writer, IPersistWriter persistWriter)
        {
            // Layout after the base words: version, skin tone key string, skin index float, hair
            // style key string, outfit key string, four color ARGB values, then the uniform index.
            base.Write(writer, persistWriter);

            writer.Write(sPlantSimVersionNumber);

            writer.Write(mOriginalSkinToneKey.ToString());
            writer.Write(mOriginalSkinToneIndex);
            writer.Write(mOriginalHairStyleKey.ToString());
            writer.Write(mPlantSimOutfitKey.ToString());

            writer.Write(OriginalHairColor[0].ARGB);
            writer.Write(OriginalHairColor[1].ARGB);
            writer.Write(OriginalHairColor[2].ARGB);
            writer.Write(OriginalHairColor[3].ARGB);
            
            writer.Write(mUniformIndex);
        }
    }

    /// <summary>
    /// Mermaid occult data: tail outfit key, tail uniform index and two variable-length color
    /// arrays.
    /// </summary>
    public class CASMermaidData : CASSupernaturalData
    {
        /// <summary>
        /// A const so that it can serve as the case label in ImportContent and Read.
        /// </summary>
        private const uint kMermaidDataVersion = 1;

        // hashes
        private const uint kHashMermaidDataVersion = 0x8169F05A;
        private const uint kHashMermaidTailSimOutfitKey = 0x7532D5E1;
        private const uint kHashMermaidTailUniformIndex = 0x47D51EF8;
        private const uint kHashMermaidScalesColors = 0xC6398597;
        private const uint kHashMermaidBraTopColors = 0x6DC72E30;

        // wardrobe data
        protected ResourceKey mTailSimOutfitKey;
        protected uint mTailUniformIndex = 1;
        /// <summary>
        /// Both color arrays start empty rather than null, so Length checks and loops work before
        /// anything has been imported, read or cloned.
        /// </summary>
        public Color[] ScalesColors = new Color[0];
        public Color[] BraTopColors = new Color[0];

        internal CASMermaidData()
            : base(OccultTypes.Mermaid)
        {
        }

        public ResourceKey TailSimOutfitKey { get { return mTailSimOutfitKey; } set { mTailSimOutfitKey = value; } }
        public uint TailUniformIndex { get { return mTailUniformIndex; } set { mTailUniformIndex = value; } }

        /// <summary>
        /// Clones one set of supernatural data to another.
        /// </summary>
        /// <param name="supernaturalData">Source data.</param>
        /// <returns>True if the cloned data is the same as otherData, false if otherData isn't the right type.</returns>
        public override bool Clone(CASSupernaturalData supernaturalData)
        {
            bool result = base.Clone(supernaturalData);

            if (result)
            {
                CASMermaidData otherData = supernaturalData as CASMermaidData;

                if (otherData != null)
                {
                    this.mTailSimOutfitKey = otherData.mTailSimOutfitKey;
                    this.mTailUniformIndex = otherData.mTailUniformIndex;

                    // An array is reallocated only when the lengths differ; otherwise the existing
                    // one is overwritten. For example, with a source of 3 scales colors and a
                    // target of 0, a new 3-element array is made and three entries are copied.
                    int numColors = otherData.ScalesColors.Length;
                    if (numColors != this.ScalesColors.Length)
                    {
                        this.ScalesColors = new Color[numColors];
                    }
                    for (int i = 0; i < numColors; ++i)
                    {
                        this.ScalesColors[i] = otherData.ScalesColors[i];
                    }

                    numColors = otherData.BraTopColors.Length;
                    if (numColors != this.BraTopColors.Length)
                    {
                        this.BraTopColors = new Color[numColors];
                    }
                    // The bound is the source's length, which equals numColors at this point.
                    for (int i = 0; i < otherData.BraTopColors.Length; ++i)
                    {
                        this.BraTopColors[i] = otherData.BraTopColors[i];
                    }
                }
            }

            return result;
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool success = base.ExportContent(resKeyTable, objIdTable, writer);

            if (success)
            {
                writer.WriteUint32(kHashMermaidDataVersion, kMermaidDataVersion);
                writer.WriteInt32(kHashMermaidTailSimOutfitKey, resKeyTable.AddKey(mTailSimOutfitKey));
                writer.WriteUint32(kHashMermaidTailUniformIndex, this.mTailUniformIndex);

                // Each color array is written under a single key by the Color.ExportColorArray
                // helper, and ImportColorArray reads it back under the same key.
                Color.ExportColorArray(writer, ScalesColors, kHashMermaidScalesColors);
                Color.ExportColorArray(writer, BraTopColors, kHashMermaidBraTopColors);
            }

            return success;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool success = base.ImportContent(resKeyTable, objIdTable, reader);

            if (success)
            {
                uint dataVersion;
                // The mermaid version uses its own hash key; a missing key gives zero, which
                // reaches default and fails the import.
                reader.ReadUint32(kHashMermaidDataVersion,out dataVersion, (uint) 0.0);
                int tailSimOutfitResKeyIndex;
                uint tailUniformIndex;
                switch (dataVersion)
                {
                    case kMermaidDataVersion:
                        // Fill in all member variables
                        if (reader.ReadInt32(kHashMermaidTailSimOutfitKey, out tailSimOutfitResKeyIndex, -1)) mTailSimOutfitKey = resKeyTable[tailSimOutfitResKeyIndex];
                        if (reader.ReadUint32(kHashMermaidTailUniformIndex, out tailUniformIndex, 1u)) mTailUniformIndex = tailUniformIndex;

                        // Using &= means both arrays are always attempted, and a failure on either
                        // one turns the overall result false. The out parameter replaces the array
                        // field.
                        success &= Color.ImportColorArray(reader, out ScalesColors, kHashMermaidScalesColors);
                        success &= Color.ImportColorArray(reader, out BraTopColors, kHashMermaidBraTopColors);

                        break;

                    default:
                        success = false;
                        break;
                }
            }

            return success;
        }

        public override void Read(FastStreamReader reader, IPersistReader persistReader)
        {
            base.Read(reader, persistReader);

            // Follows the base's version and type words.
            uint dataVersion = reader.ReadUInt32();
            switch (dataVersion)
            {
                case kMermaidDataVersion:
                    // read resource key for tail sim outfit and the uniform index
                    string mermaidTailSimOutfitKeyString = reader.ReadString();
                    mTailSimOutfitKey = ResourceKey.Parse(mermaidTailSimOutfitKeyString);
                    this.mTailUniformIndex = reader.ReadUInt32();

                    // read scale colors
                    uint colorsCount = reader.ReadUInt32();
                    this.ScalesColors = new Color[colorsCount];
                    for (int i = 0; i < colorsCount; i++)
                    { this.ScalesColors[i].ARGB = reader.ReadUInt32(); }

                    // read bra/top colors
                    colorsCount = reader.ReadUInt32();
                    this.BraTopColors = new Color[colorsCount];
                    for (int i = 0; i < colorsCount; i++)
                    { this.BraTopColors[i].ARGB = reader.ReadUInt32(); }

                    break;

                default:
                    break;
            }
        }

        public override void Write(FastStreamWriter writer, IPersistWriter persistWriter)
        {
            base.Write(writer, persistWriter);

            // store data version
            writer.Write(kMermaidDataVersion);

            // get the current tail wardrobe info
            writer.Write(mTailSimOutfitKey.ToString());
            writer.Write(mTailUniformIndex);

            // scales colors
            uint colorsCount = (uint)ScalesColors.Length;
            writer.Write(colorsCount);
            for (int i = 0; i < colorsCount; i++)
            { writer.Write(ScalesColors[i].ARGB); }

            // bra/top colors
            colorsCount = (uint)BraTopColors.Length;
            writer.Write(colorsCount);
            for (int i = 0; i < colorsCount; i++)
            { writer.Write(BraTopColors[i].ARGB); }
        }
    }
}
