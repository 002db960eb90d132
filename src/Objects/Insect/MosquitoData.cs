/*
 * Describes mosquitoes, which reuse the butterfly animation parameter and enter-state names, so
 * the catch animation treats them like butterflies. They have their own VFX prefix, classification
 * and counter. Because ShowInCollectionJournal is false, both random-pick helpers in InsectData
 * skip them.
 */
namespace Sims3.Gameplay.Objects.Insect {
    public class MosquitoData : Sims3.Gameplay.Objects.Insect.InsectData {
        public const int TotalBaseGameButterflies = 10;
        /// <summary>
        /// Kept apart from ButterflyData's counter, so mosquitoes never raise the butterfly total.
        /// </summary>
        private static int sTotalNumber;
        private static string kVfxPrePrefix = "ep10MosquitosFlying";
        private static string kJazzInsectParamName = "Butterfly";
        private static string kJazzEnterStateName = "EnterButterfly";
        public static int TotalNumber { get {
            return sTotalNumber;
        } }
        public override Sims3.Gameplay.Objects.Insect.InsectClassification Classification { get {
            return Sims3.Gameplay.Objects.Insect.InsectClassification.Mosquito;
        } }
        public override bool ShowInCollectionJournal { get {
            return false;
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
        public MosquitoData() {
        }
    }
}
