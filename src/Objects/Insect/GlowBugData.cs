/*
 * Supplies the glow bug's classification, VFX prefix, and animation parameter and enter-state
 * names to InsectData, and marks it as shown in the collection journal. A static count, raised
 * only by IncrementTotalNumber, tracks how many there are.
 */
namespace Sims3.Gameplay.Objects.Insect {
    public class GlowBugData : Sims3.Gameplay.Objects.Insect.InsectData {
        public const int TotalBaseGameGlowBugs = 10;
        private static int sTotalNumber;
        private static string kVfxPrePrefix = "ep6GlowBugs";
        /// <summary>
        /// "GlowBug" is the one parameter name for which AcquireInitAndEnterStateMachine does not
        /// bind the insect object as an actor, so only the sim and the jig are set.
        /// </summary>
        private static string kJazzInsectParaName = "GlowBug";
        private static string kJazzEnterStateName = "EnterGlowbug";
        public static int TotalNumber { get {
            return sTotalNumber;
        } }
        public override Sims3.Gameplay.Objects.Insect.InsectClassification Classification { get {
            return Sims3.Gameplay.Objects.Insect.InsectClassification.GlowBug;
        } }
        public override bool ShowInCollectionJournal { get {
            return true;
        } }
        protected override string GetVfxNamePrePrefix() {
            return kVfxPrePrefix;
        }
        public override System.String GetJazzInsectParameterName() {
            return kJazzInsectParaName;
        }
        public override System.String GetJazzEnterStateName() {
            return kJazzEnterStateName;
        }
        public override void IncrementTotalNumber() {
            sTotalNumber++;
        }
        public GlowBugData() {
        }
    }
}
