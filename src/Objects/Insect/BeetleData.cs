/*
 * Supplies the beetle-specific values that the shared insect logic in InsectData asks for: its
 * classification, journal visibility, VFX prefix, and the parameter and enter-state names for the
 * animation graph. It also keeps a count of beetles, which rises only through IncrementTotalNumber
 * and is read through TotalNumber. ParseRow lets the base class fill the common fields first and
 * then, when EP5 is installed, builds cat-hunting prey data from the same row.
 */
namespace Sims3.Gameplay.Objects.Insect {
    public class BeetleData : Sims3.Gameplay.Objects.Insect.InsectData {
        public const int TotalBaseGameBeetles = 10;
        /// <summary>
        /// One counter shared by every BeetleData instance, kept apart from the counters of the
        /// other insect classes.
        /// </summary>
        private static int sTotalNumber;
        private static string kVfxPrePrefix = "beetle";
        private static string kJazzInsectParamName = "Beetle";
        private static string kJazzEnterStateName = "EnterBeetle";
        protected Sims3.Gameplay.ObjectComponents.CatHuntingComponent.PreyData mPreyData;
        public static int TotalNumber { get {
            return sTotalNumber;
        } }
        public Sims3.Gameplay.ObjectComponents.CatHuntingComponent.PreyData PreyData { get {
            return mPreyData;
        } }
        public override Sims3.Gameplay.Objects.Insect.InsectClassification Classification { get {
            return Sims3.Gameplay.Objects.Insect.InsectClassification.Beetle;
        } }
        public override bool ShowInCollectionJournal { get {
            return true;
        } }
        protected override string GetVfxNamePrePrefix() {
            return kVfxPrePrefix;
        }
        public override void ParseRow(Sims3.Gameplay.Utilities.XmlDbRow dr, string tabName) {
            // This must run first, because it sets mRarity, which PreyData.ParseRow reads.
            base.ParseRow(dr, tabName);
            // Without EP5, mPreyData is never created and PreyData returns null.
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
        public BeetleData() {
        }
    }
}
