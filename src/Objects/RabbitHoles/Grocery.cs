using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    /// <summary>
    /// The grocery store, where the grocery clerks work.
    /// A rabbit hole the engine creates with its parameterless constructor; at start-up it
    /// offers a career location for each career it hosts.
    /// </summary>
    public class Grocery : RabbitHole, IGrocery
    {
        [Tunable]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();

        public Grocery()
            : base(RabbitHoleType.Grocery)
        {
        }

        public override RabbitHoleTuningClass RabbitHoleTuning
        {
            get { return kRabbitHoleTuning; }
        }

        public Quality QualityOfIngredients
        {
            get { return Recipe.kFridgeQualityOfIngredientsPurchased; }
        }

        public override void OnStartupRabbitHole()
        {
            AddCareerLocations(OccupationNames.PTGroceryStoreClerk);
        }
    }
}
