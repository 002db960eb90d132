/*
 * Holds the settings for placing an object at a random spot: whether inside and outside count,
 * allowed terrain types and floors, how many tries to make, whether to yield, and the
 * location-finding parameters.
 */
using System.Runtime.CompilerServices;
using Sims3.SimIFace;
using static Sims3.SimIFace.World;

namespace Sims3.Gameplay
{
    public struct RandomObjectPlacementParams
    {
        public RandomObjectPlacementParams(bool insideValid, bool outsideValid)
        {
            InsideValid = insideValid;
            OutsideValid = outsideValid;
            // The search starts with Vector3.Invalid as its position and prefers empty tiles.
            FglParams = new FindGoodLocationParams(Vector3.Invalid);
            FglParams.BooleanConstraints |= FindGoodLocationBooleans.PreferEmptyTiles;
            ValidTypes = TerrainType.LotTerr | TerrainType.WorldTerr;
            MaxTries = 20;
            ValidFloors = null;
            Yield = false;
        }

        public FindGoodLocationParams FglParams;
        public bool InsideValid;
        public bool OutsideValid;
        public TerrainType ValidTypes;
        public int MaxTries;
        public sbyte[] ValidFloors;
        public bool Yield;
    }
}
