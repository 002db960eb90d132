/*
 * Supplies the butterfly-specific values that InsectData asks for: its classification, VFX prefix,
 * animation parameter and enter-state names, and that it is shown in the collection journal. A
 * static count of butterflies rises only through IncrementTotalNumber and is read through
 * TotalNumber.
 */
namespace Sims3.Gameplay.Objects.Insect {
    public class ButterflyData : Sims3.Gameplay.Objects.Insect.InsectData {
        public const int TotalBaseGameButterflies = 10;
        /// <summary>
        /// This counter is shared by all ButterflyData instances. MosquitoData keeps its own
        /// counter even though it uses the butterfly animation names.
        /// </summary>
        private static int sTotalNumber;
        private static string kVfxPrePrefix = "butterfly";
        private static string kJazzInsectParamName = "Butterfly";
        private static string kJazzEnterStateName = "EnterButterfly";
        public static int TotalNumber { get {
            return sTotalNumber;
        } }
        public override Sims3.Gameplay.Objects.Insect.InsectClassification Classification { get {
            return Sims3.Gameplay.Objects.Insect.InsectClassification.Butterfly;
        } }
        public override bool ShowInCollectionJournal { get {
            return true;
        } }
        protected override string GetVfxNamePrePrefix() {
            return kVfxPrePrefix;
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
        public ButterflyData() {
        }
    }
}
