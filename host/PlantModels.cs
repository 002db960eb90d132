using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace;

namespace Host
{
    public static partial class Start
    {
        // The engine's plant models: a harvest plant's model holds the six harvest slots (Plant.ContainmentSlots) its produce
        // grows in, in each product's package.
        private static void AddPlantModels()
        {
            Slot[] harvestSlots = new Slot[] { Plant.ContainmentSlots.Harvest1, Plant.ContainmentSlots.Harvest2, Plant.ContainmentSlots.Harvest3,
                Plant.ContainmentSlots.Harvest4, Plant.ContainmentSlots.Harvest5, Plant.ContainmentSlots.Harvest6 };
            foreach (Type type in typeof(Sims3.Gameplay.Gameflow).Assembly.GetTypes())
            {
                if (typeof(HarvestPlant).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    foreach (ProductVersion version in Enum.GetValues(typeof(ProductVersion)))
                    {
                        Slots.SetSlotNames(GlobalFunctions.CreateProductKey(type.Name, version), harvestSlots, null);
                    }
                }
            }
        }
    }
}
