/*
 * Defines the seed item for the Omni Plant: it names itself Omni Plant Seed, loads the Omni Plant
 * seed data on startup if none is set yet, and reports a fixed footprint hash.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.GameEntry;

using Sims3.SimIFace;


namespace Sims3.Gameplay.Objects.Gardening
{
    public class OmniPlantSeed : PlantableNonIngredient
    {
        /// <summary>
        /// The FootprintHash used by every Omni Plant Seed.
        /// </summary>
        private const uint kFootprintHash = 0xDCAD311;
        public OmniPlantSeed()
        {
            // Fixed key for this seed type; it differs from the plant's own key, Omni Plant.
            mKey = "Omni Plant Seed";
        }
        public override void OnStartup()
        {
            // Seed data is filled in only when missing, and before base.OnStartup runs.
            if(this.mData == null)
            {
                this.mData = PlantableNonIngredientData.GetSeedDataForName("Omni Plant");
            }
            base.OnStartup();
        }
        protected override uint GetFootprintHash()
        {
            return kFootprintHash;
        }
    }
}
