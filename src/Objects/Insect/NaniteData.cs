/*
 * Describes nanites: their classification, VFX prefix, animation names and their own graph name,
 * which InsectData uses when the parameter name is "Nanite". Fixed arrays list all 20 nanite types
 * and split them into common, uncommon and rare tiers, independent of the Rarity column that
 * ParseRow reads. GetNaniteData looks a nanite up in sData by enum name, and IsNanite checks
 * membership using only the fixed list. Nanites are marked as not edible by humans, and with EP5
 * they carry prey data just as beetles do.
 */
namespace Sims3.Gameplay.Objects.Insect {
    public class NaniteData : Sims3.Gameplay.Objects.Insect.InsectData {
        public const int TotalBaseGameNanites = 20;
        private static int sTotalNumber;
        private static string kVfxPrePrefix = "Nanites";
        private static string kJazzInsectParamName = "Nanite";
        private static string kJazzEnterStateName = "EnterNanite";
        /// <summary>
        /// InsectData.AcquireInitAndEnterStateMachine reads this graph name in place of its own
        /// default when the parameter name is "Nanite".
        /// </summary>
        public static string kJazzGraphName = "CollectionNanite";
        protected Sims3.Gameplay.ObjectComponents.CatHuntingComponent.PreyData mPreyData;
        /// <summary>
        /// Holds 20 entries, matching TotalBaseGameNanites. It is the union of the 8 common, 6
        /// uncommon and 6 rare arrays below.
        /// </summary>
        private static Sims3.Gameplay.Objects.Insect.InsectType[] kAllNanites = new Sims3.Gameplay.Objects.Insect.InsectType[] {
            Sims3.Gameplay.Objects.Insect.InsectType.DediteNanite, Sims3.Gameplay.Objects.Insect.InsectType.LiteNanite, Sims3.Gameplay.Objects.Insect.InsectType.CausticNanite, Sims3.Gameplay.Objects.Insect.InsectType.SpriteNanite,
            Sims3.Gameplay.Objects.Insect.InsectType.TribbleNanite, Sims3.Gameplay.Objects.Insect.InsectType.HeisenbergNanite, Sims3.Gameplay.Objects.Insect.InsectType.LeptonNanite, Sims3.Gameplay.Objects.Insect.InsectType.QuantumNanite,
            Sims3.Gameplay.Objects.Insect.InsectType.CondensorNanite, Sims3.Gameplay.Objects.Insect.InsectType.TunnellingNanite, Sims3.Gameplay.Objects.Insect.InsectType.TorqueNanite, Sims3.Gameplay.Objects.Insect.InsectType.AccretionNanite,
            Sims3.Gameplay.Objects.Insect.InsectType.InductionNanite, Sims3.Gameplay.Objects.Insect.InsectType.ImpedanceNanite, Sims3.Gameplay.Objects.Insect.InsectType.DampingNanite, Sims3.Gameplay.Objects.Insect.InsectType.DispersionNanite,
            Sims3.Gameplay.Objects.Insect.InsectType.ThermopticNanite, Sims3.Gameplay.Objects.Insect.InsectType.EntropicNanite, Sims3.Gameplay.Objects.Insect.InsectType.DisplacementNanite, Sims3.Gameplay.Objects.Insect.InsectType.UberNanite
        };
        private static Sims3.Gameplay.Objects.Insect.InsectType[] kCommonNanites = new Sims3.Gameplay.Objects.Insect.InsectType[] {
            Sims3.Gameplay.Objects.Insect.InsectType.DediteNanite, Sims3.Gameplay.Objects.Insect.InsectType.LiteNanite, Sims3.Gameplay.Objects.Insect.InsectType.CausticNanite, Sims3.Gameplay.Objects.Insect.InsectType.SpriteNanite,
            Sims3.Gameplay.Objects.Insect.InsectType.TribbleNanite, Sims3.Gameplay.Objects.Insect.InsectType.HeisenbergNanite, Sims3.Gameplay.Objects.Insect.InsectType.LeptonNanite, Sims3.Gameplay.Objects.Insect.InsectType.QuantumNanite
        };
        private static Sims3.Gameplay.Objects.Insect.InsectType[] kUncommonNanites = new Sims3.Gameplay.Objects.Insect.InsectType[] {
            Sims3.Gameplay.Objects.Insect.InsectType.CondensorNanite, Sims3.Gameplay.Objects.Insect.InsectType.TunnellingNanite, Sims3.Gameplay.Objects.Insect.InsectType.TorqueNanite,
            Sims3.Gameplay.Objects.Insect.InsectType.AccretionNanite, Sims3.Gameplay.Objects.Insect.InsectType.InductionNanite, Sims3.Gameplay.Objects.Insect.InsectType.ImpedanceNanite
        };
        private static Sims3.Gameplay.Objects.Insect.InsectType[] kRareNanites = new Sims3.Gameplay.Objects.Insect.InsectType[] {
            Sims3.Gameplay.Objects.Insect.InsectType.DampingNanite, Sims3.Gameplay.Objects.Insect.InsectType.DispersionNanite, Sims3.Gameplay.Objects.Insect.InsectType.ThermopticNanite,
            Sims3.Gameplay.Objects.Insect.InsectType.EntropicNanite, Sims3.Gameplay.Objects.Insect.InsectType.DisplacementNanite, Sims3.Gameplay.Objects.Insect.InsectType.UberNanite
        };
        public static int TotalNumber { get {
            return sTotalNumber;
        } }
        public Sims3.Gameplay.ObjectComponents.CatHuntingComponent.PreyData PreyData { get {
            return mPreyData;
        } }
        public override Sims3.Gameplay.Objects.Insect.InsectClassification Classification { get {
            return Sims3.Gameplay.Objects.Insect.InsectClassification.Nanite;
        } }
        /// <summary>
        /// Each accessor returns the shared static array itself, so a write through it changes the
        /// list for every caller.
        /// </summary>
        public static Sims3.Gameplay.Objects.Insect.InsectType[] AllNanites { get {
            return kAllNanites;
        } }
        public static Sims3.Gameplay.Objects.Insect.InsectType[] CommonNanites { get {
            return kCommonNanites;
        } }
        public static Sims3.Gameplay.Objects.Insect.InsectType[] UncommonNanites { get {
            return kUncommonNanites;
        } }
        public static Sims3.Gameplay.Objects.Insect.InsectType[] RareNanites { get {
            return kRareNanites;
        } }
        public override bool ShowInCollectionJournal { get {
            return true;
        } }
        /// <summary>
        /// Overrides the base default of true.
        /// </summary>
        public override bool EdibleByHumans { get {
            return false;
        } }
        protected override string GetVfxNamePrePrefix() {
            return kVfxPrePrefix;
        }
        public override void ParseRow(Sims3.Gameplay.Utilities.XmlDbRow dr, string tabName) {
            // This must come first so that mRarity is set before PreyData.ParseRow uses it.
            // Without EP5, PreyData stays null.
            base.ParseRow(dr, tabName);
            if (Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP5)) {
                mPreyData = new Sims3.Gameplay.ObjectComponents.CatHuntingComponent.PreyData();
                mPreyData.ParseRow(dr, mRarity);
            }
        }
        public override System.String GetJazzInsectParameterName() {
            return kJazzInsectParamName;
        }
        public override System.String GetJazzEnterStateName() {
            return kJazzEnterStateName;
        }
        public override void IncrementTotalNumber() {
            sTotalNumber++;
        }
        /// <summary>
        /// Returns null in three cases: name is not an InsectType member, the type has no entry in
        /// sData, or the entry is not a NaniteData. For example, "DediteNanite" returns that entry
        /// once it is in sData.
        /// </summary>
        public static Sims3.Gameplay.Objects.Insect.NaniteData GetNaniteData(string name) {
            Sims3.Gameplay.Objects.Insect.InsectType insectType;
            Sims3.Gameplay.Objects.Insect.InsectData data;
            if (Sims3.Gameplay.Utilities.ParserFunctions.TryParseEnum<Sims3.Gameplay.Objects.Insect.InsectType>(name, out insectType, Sims3.Gameplay.Objects.Insect.InsectType.Undefined) && sData.TryGetValue(insectType, out data))
                return data as Sims3.Gameplay.Objects.Insect.NaniteData;
            return null;
        }
        /// <summary>
        /// A linear scan of the fixed 20-entry list. It does not consult sData, so it returns true
        /// even for a nanite type whose data was never loaded.
        /// </summary>
        public static bool IsNanite(Sims3.Gameplay.Objects.Insect.InsectType insect) {
            for (int i = 0; i < kAllNanites.Length; i++) {
                if (kAllNanites[i] == insect)
                    return true;
            }
            return false;
        }
        public NaniteData() {
        }
    }
}
