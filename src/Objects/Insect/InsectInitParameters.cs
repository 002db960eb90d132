/*
 * Carries the insect type, and optionally a cost, into simulator object creation. The one-argument
 * constructor sets Cost to float.MinValue rather than zero, so code reading it can tell that no
 * cost was passed.
 */
namespace Sims3.Gameplay.Objects.Insect {
    public class InsectInitParameters : Sims3.SimIFace.Simulator.ObjectInitParameters {
        public Sims3.Gameplay.Objects.Insect.InsectType InsectType;
        public float Cost;
        protected InsectInitParameters() {
        }
        public InsectInitParameters(Sims3.Gameplay.Objects.Insect.InsectType insectType) {
            InsectType = insectType;
            Cost = float.MinValue;
        }
        public InsectInitParameters(Sims3.Gameplay.Objects.Insect.InsectType insectType, float cost) {
            InsectType = insectType;
            Cost = cost;
        }
    }
}
