/*
 * Turns a seed object into a money tree: the constructor sets its item key, and OnStartup fills in
 * missing data from the "Money Tree" seed entry before base startup runs.
 */
using Sims3.Gameplay.Objects.Decorations;
using Sims3.SimIFace;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Objects.Gardening
{
    public class MoneyTreeSeed : PlantableNonIngredient
    {
        private const uint kFootprintHash = 0x0DCAD311;

        public MoneyTreeSeed()
            : base()
        {
            mKey = "Money Tree Seed";
        }

        public override void OnStartup()
        {
            if (mData == null)
            {
                mData = PlantableNonIngredientData.GetSeedDataForName("Money Tree");
            }
            base.OnStartup();
        }

        /// <summary>
        /// Gives this seed its own footprint instead of the base one.
        /// </summary>
        protected override uint GetFootprintHash()
        {
            return kFootprintHash;
        }
    }
}
