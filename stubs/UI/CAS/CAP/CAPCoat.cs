// Stand-in for the engine UI's create-a-pet coat panel: gathers the coat choices of a species' breeds.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.CAS.CAP
{
    public static class CAPCoat
    {
        public static void AddBreedCoats(List<ResourceKey> coatKeys, List<CASController.BreedOutfit> breedOutfits)
        {
            if (breedOutfits == null)
            {
                return;
            }
            foreach (CASController.BreedOutfit breed in breedOutfits)
            {
                foreach (ResourceKey key in breed.CoatKeys)
                {
                    if (!coatKeys.Contains(key))
                    {
                        coatKeys.Add(key);
                    }
                }
            }
        }
    }
}
