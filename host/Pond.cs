using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Host
{
    public static partial class Start
    {
        // The world file's pond: a few tiles of the home lot's terrain below the sea level (the stand-in's water), beside the
        // house, five metres square from the lot's corner at x z.
        private static void AddPond(Lot lot, float x, float z)
        {
            for (float dx = 0f; dx < 5f; dx++)
            {
                for (float dz = 0f; dz < 5f; dz++)
                {
                    World.LotSetTerrainHeight(lot.LotId, x + dx, z + dz, World.SeaLevel - 1f);
                }
            }
        }
    }
}
