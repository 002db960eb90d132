/*
 * Holds the tuning data for one insect type, parsed from a spreadsheet row, and the static lookups
 * built over all types. Subclasses supply the per-kind pieces (classification, VFX prefix,
 * animation names, counters), and ParseRow fills the shared fields. The static sData map from
 * InsectType to its data is read by the random-pick helpers and by NaniteData.GetNaniteData. Other
 * statics find insect jigs in the world, start the catch animation state machine, and build
 * thumbnail keys from the parsed model string.
 */
namespace Sims3.Gameplay.Objects.Insect {
    public abstract class InsectData {
        private const string sLocalizationKey = "Gameplay/Objects/Insect/InsectData";
        private const string kExcelBaseNamespace = "Gameplay/Excel/Insects/";
        private const string kJazzGraphName = "CollectionInsect";
        protected string mName;
        protected string mDescription;
        /// <summary>
        /// Stays empty until ParseRow stores the CodeVersion column, which EPVersion exposes.
        /// </summary>
        protected string mCodeVersion = string.Empty;
        protected string mModelMaterial;
        protected string mVfxSubstring;
        protected int mCost;
        protected float mCostRandomness;
        protected float mCatchChance;
        protected float mSpawnStartHour;
        /// <summary>
        /// This default of 23 only applies before ParseRow runs. ParseRow falls back to 24 when the
        /// column is missing or can't be parsed.
        /// </summary>
        protected float mSpawnStopHour = 23;
        /// <summary>
        /// The cast -1 is kept unless the RequiredWorld column parses, because ParseRow only
        /// overwrites it on success.
        /// </summary>
        protected Sims3.SimIFace.WorldName mRequiredWorld = (Sims3.SimIFace.WorldName)(-1);
        public float mVersion;
        protected Sims3.Gameplay.Objects.Insect.InsectRarity mRarity = Sims3.Gameplay.Objects.Insect.InsectRarity.Common;
        public abstract Sims3.Gameplay.Objects.Insect.InsectClassification Classification { get; }
        public string Name { get {
            return mName;
        } }
        public string ModelMaterial { get {
            return mModelMaterial;
        } }
        public Sims3.Gameplay.Objects.Insect.InsectRarity Rarity { get {
            return mRarity;
        } }
        public string EPVersion { get {
            return mCodeVersion;
        } }
        public int BaseCost { get {
            return mCost;
        } }
        public float CostRandomness { get {
            return mCostRandomness;
        } }
        public float CatchChance { get {
            return mCatchChance;
        } }
        public float StartSpawnHour { get {
            return mSpawnStartHour;
        } }
        public float StopSpawnHour { get {
            return mSpawnStopHour;
        } }
        public Sims3.SimIFace.WorldName RequiredWorld { get {
            return mRequiredWorld;
        } }
        public virtual bool EdibleByHumans { get {
            return true;
        } }
        /// <summary>
        /// Created empty by the static constructor. The lookups scan every entry, so an entry's
        /// Rarity, runtime type and ShowInCollectionJournal decide whether it can be picked at
        /// random.
        /// </summary>
        public static System.Collections.Generic.Dictionary<Sims3.Gameplay.Objects.Insect.InsectType, Sims3.Gameplay.Objects.Insect.InsectData> sData;
        public static readonly Sims3.SimIFace.ThumbnailKey kBlueThumbKey;
        public static readonly Sims3.SimIFace.ThumbnailKey kGreenThumbKey;
        public static readonly Sims3.SimIFace.ThumbnailKey kPinkThumbKey;
        public abstract bool ShowInCollectionJournal { get; }
        protected abstract string GetVfxNamePrePrefix();
        public abstract System.String GetJazzInsectParameterName();
        public abstract System.String GetJazzEnterStateName();
        public abstract void IncrementTotalNumber();
        /// <summary>
        /// Builds the key as this class's localization namespace plus a colon plus name, so "Rare"
        /// becomes "Gameplay/Objects/Insect/InsectData:Rare".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters) {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Insect/InsectData:" + name, parameters);
        }
        /// <summary>
        /// Name and description are stored as localization keys, not text. For example, tabName
        /// "Beetles" with a LocalizedName of "X" gives "Gameplay/Excel/Insects/Beetles:X", which
        /// GetLocalizedName later resolves. Number columns fall back when missing or malformed:
        /// Value to 20, ValueRandomness to 0.1, CatchChance to 0.5, and spawn hours to 0 and 24.
        /// </summary>
        public virtual void ParseRow(Sims3.Gameplay.Utilities.XmlDbRow dr, string tabName) {
            string kExcelNamespace = kExcelBaseNamespace + tabName + ":";

            mName = kExcelNamespace + dr["LocalizedName"];
            mDescription = kExcelNamespace + dr["LocalizedDescription"];

            mModelMaterial = dr["ModelMaterial"];
            mVfxSubstring = dr["VfxSubstring"];

            mCodeVersion = dr["CodeVersion"];

            Sims3.Gameplay.Utilities.ParserFunctions.TryParseEnum<Sims3.Gameplay.Objects.Insect.InsectRarity>(dr["Rarity"], out mRarity, Sims3.Gameplay.Objects.Insect.InsectRarity.Common);

            mCost = Sims3.Gameplay.Utilities.ParserFunctions.ParseInt(dr["Value"], 20);
            mCostRandomness = Sims3.Gameplay.Utilities.ParserFunctions.ParseFloat(dr["ValueRandomness"], 0.1f);
            mCatchChance = Sims3.Gameplay.Utilities.ParserFunctions.ParseFloat(dr["CatchChance"], 0.5f);

            mSpawnStartHour = Sims3.Gameplay.Utilities.ParserFunctions.ParseFloat(dr["TimeOfDayStartSpawn"], 0);
            mSpawnStopHour = Sims3.Gameplay.Utilities.ParserFunctions.ParseFloat(dr["TimeOfDayStopSpawn"], 24);

            Sims3.SimIFace.WorldName requiredWorld;
            // mRequiredWorld changes only when the parse succeeds, so a blank column keeps the
            // earlier value.
            if (Sims3.Gameplay.Utilities.ParserFunctions.TryParseEnum<Sims3.SimIFace.WorldName>(dr["RequiredWorld"], out requiredWorld, (Sims3.SimIFace.WorldName)(-1), true))
                mRequiredWorld = requiredWorld;
        }
        /// <summary>
        /// Keeps journal-visible entries of the given rarity. When type is not null, an entry also
        /// needs that exact runtime type, so a subclass does not count as a match. A null type
        /// accepts every class.
        /// </summary>
        public static Sims3.Gameplay.Objects.Insect.InsectType GetRandomInsect(Sims3.Gameplay.Objects.Insect.InsectRarity rarity, System.Type type) {
            System.Collections.Generic.List<Sims3.Gameplay.Objects.Insect.InsectType> list = new System.Collections.Generic.List<Sims3.Gameplay.Objects.Insect.InsectType>();
            foreach (System.Collections.Generic.KeyValuePair<Sims3.Gameplay.Objects.Insect.InsectType, Sims3.Gameplay.Objects.Insect.InsectData> pair in sData) {
                if (pair.Value.Rarity == rarity && (type == null || pair.Value.GetType() == type) && pair.Value.ShowInCollectionJournal)
                    list.Add(pair.Key);
            }

            return Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList(list);
        }
        /// <summary>
        /// The inverse filter: it drops entries whose exact runtime type equals type. Entries
        /// hidden from the journal, such as mosquitoes, are never returned. With no candidates it
        /// returns InsectType.Undefined instead of picking from an empty list.
        /// </summary>
        public static Sims3.Gameplay.Objects.Insect.InsectType GetRandomInsectNotOfType(Sims3.Gameplay.Objects.Insect.InsectRarity rarity, System.Type type) {
            System.Collections.Generic.List<Sims3.Gameplay.Objects.Insect.InsectType> list = new System.Collections.Generic.List<Sims3.Gameplay.Objects.Insect.InsectType>();
            foreach (System.Collections.Generic.KeyValuePair<Sims3.Gameplay.Objects.Insect.InsectType, Sims3.Gameplay.Objects.Insect.InsectData> pair in sData) {
                if (pair.Value.Rarity == rarity && pair.Value.GetType() != type && pair.Value.ShowInCollectionJournal)
                    list.Add(pair.Key);
            }

            if (list.Count == 0)
                return Sims3.Gameplay.Objects.Insect.InsectType.Undefined;
            return Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList(list);
        }
        /// <summary>
        /// Callers must handle null. The list is only allocated on the first matching jig, so when
        /// no jig of insectType exists the method returns null, not an empty list.
        /// </summary>
        public static System.Collections.Generic.List<Sims3.Gameplay.Interfaces.IInsectJig> GetAllInsectJigsInWorldOfType(Sims3.Gameplay.Objects.Insect.InsectType insectType) {
            System.Collections.Generic.List<Sims3.Gameplay.Interfaces.IInsectJig> jigs = null;

            foreach (Sims3.Gameplay.Interfaces.IInsectJig jig in Sims3.Gameplay.Queries.GetObjects<Sims3.Gameplay.Interfaces.IInsectJig>()) {
                if (jig.InsectType == insectType) {
                    Sims3.SimIFace.Lazy.Allocate(ref jigs);
                    jigs.Add(jig);
                }
            }

            return jigs;
        }
        public string GetVfxNamePrefix() {
            // Puts the subclass prefix in front of the row's VfxSubstring. For example, "beetle"
            // plus "Red" gives "beetleRed".
            return GetVfxNamePrePrefix() + mVfxSubstring;
        }
        public string GetLocalizedName() {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString(mName);
        }
        public string GetLocalizedRarity() {
            // Each of the four known rarities has its own localized label. Any other value gets
            // the fixed string below.
            switch (mRarity) {
                case Sims3.Gameplay.Objects.Insect.InsectRarity.Common: return InsectData.LocalizeString("Common");
                case Sims3.Gameplay.Objects.Insect.InsectRarity.Uncommon: return InsectData.LocalizeString("Uncommon");
                case Sims3.Gameplay.Objects.Insect.InsectRarity.Rare: return InsectData.LocalizeString("Rare");
                case Sims3.Gameplay.Objects.Insect.InsectRarity.ExtraordinarilyUnusual: return InsectData.LocalizeString("ExtraordinarilyUnusual");
            }

            return "*** Unlocalized insect rarity ***";
        }
        /// <summary>
        /// Picks the animation graph and binds the actors before entering the start state. "x" is
        /// always the sim and "jig" is always the jig. Nanites switch to NaniteData's graph, and
        /// glow bugs skip the insect actor. The trait interests are added before EnterState. If
        /// Acquire returns null, nothing is set up and null is returned.
        /// </summary>
        public static Sims3.SimIFace.StateMachineClient AcquireInitAndEnterStateMachine(Sims3.Gameplay.Actors.Sim sim, Sims3.Gameplay.Abstracts.GameObject insect, Sims3.Gameplay.Interfaces.IGameObject insectJig, string jazzInsectParameterName, string jazzEnterStateName) {
            string stateMachineName = kJazzGraphName;
            if (jazzInsectParameterName == "Nanite")
                stateMachineName = Sims3.Gameplay.Objects.Insect.NaniteData.kJazzGraphName;

            Sims3.SimIFace.StateMachineClient smc = Sims3.SimIFace.StateMachineClient.Acquire(sim, stateMachineName);
            if (smc != null) {
                smc.AddInterests(Sims3.Gameplay.ActorSystems.TraitNames.Clumsy, Sims3.Gameplay.ActorSystems.TraitNames.Unlucky, Sims3.Gameplay.ActorSystems.TraitNames.HatesOutdoors, Sims3.Gameplay.ActorSystems.TraitNames.Lucky);

                smc.SetActor("x", sim);
                if (jazzInsectParameterName != "GlowBug")
                    smc.SetActor(jazzInsectParameterName, insect);
                smc.SetActor("jig", insectJig);

                smc.EnterState("x", jazzEnterStateName);
            }

            return smc;
        }
        public Sims3.SimIFace.ThumbnailKey GetThumbnailKey() {
            return GetThumbnailKey(Sims3.SimIFace.ThumbnailSize.Small);
        }
        /// <summary>
        /// Splits mModelMaterial into model, state and material names, but the state is not used.
        /// The geometry key comes from the model name. When the string has a material part, its
        /// 32-bit hash is added to the key with 0u in the slot before it.
        /// </summary>
        public Sims3.SimIFace.ThumbnailKey GetThumbnailKey(Sims3.SimIFace.ThumbnailSize thumbnailSize) {
            string modelName = null;
            string modelHash = null;
            string stateName = null;
            Sims3.Gameplay.Utilities.ParserFunctions.ParseModelGeoStateMaterialNames(mModelMaterial, out modelName, out stateName, out modelHash);

            Sims3.SimIFace.ResourceKey geomKey = Sims3.UI.UIUtils.GetModelResourceKey(modelName);
            if (modelHash == null)
                return new Sims3.SimIFace.ThumbnailKey(geomKey, thumbnailSize);
            else
                return new Sims3.SimIFace.ThumbnailKey(geomKey, thumbnailSize, 0u, Sims3.SimIFace.ResourceUtils.HashString32(modelHash));
        }
        protected InsectData() {
        }
        /// <summary>
        /// Builds three medium thumbnails for the WillOWisp variants from hashed instance names, a
        /// fixed resource type value and the EP3 group, then creates the empty sData map.
        /// </summary>
        static InsectData() {
            kBlueThumbKey = new Sims3.SimIFace.ThumbnailKey(new Sims3.SimIFace.ResourceKey(Sims3.SimIFace.ResourceUtils.HashString64("WillOWisp_Blue"), 796721156u, Sims3.SimIFace.ResourceUtils.ProductVersionToGroupId(Sims3.SimIFace.ProductVersion.EP3)), Sims3.SimIFace.ThumbnailSize.Medium);
            kGreenThumbKey = new Sims3.SimIFace.ThumbnailKey(new Sims3.SimIFace.ResourceKey(Sims3.SimIFace.ResourceUtils.HashString64("WillOWisp_Green"), 796721156u, Sims3.SimIFace.ResourceUtils.ProductVersionToGroupId(Sims3.SimIFace.ProductVersion.EP3)), Sims3.SimIFace.ThumbnailSize.Medium);
            kPinkThumbKey = new Sims3.SimIFace.ThumbnailKey(new Sims3.SimIFace.ResourceKey(Sims3.SimIFace.ResourceUtils.HashString64("WillOWisp_Pink"), 796721156u, Sims3.SimIFace.ResourceUtils.ProductVersionToGroupId(Sims3.SimIFace.ProductVersion.EP3)), Sims3.SimIFace.ThumbnailSize.Medium);
            sData = new System.Collections.Generic.Dictionary<Sims3.Gameplay.Objects.Insect.InsectType, Sims3.Gameplay.Objects.Insect.InsectData>();
        }
    }
}
