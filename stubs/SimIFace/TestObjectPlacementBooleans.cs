// Stand-in for the engine's TestObjectPlacementBooleans: options of an object placement test, as flags.
using System;

namespace Sims3.SimIFace
{
    [Flags]
    public enum TestObjectPlacementBooleans : uint
    {
        None = 0x0,
        UsesFootprintRadius = 0x1,
        UseAllClubs = 0x2,
        DisableRoofCheck = 0x4,
        MustBeWithinFootprint = 0x8,
        InWorldSpace = 0x10,
        ShouldApplyFootprintPenalty = 0x20,
        DisableIntersectionWithTerrain = 0x40,
        Default = 0x80,
        CheckSimpOverlapOutfits = 0x100,
        MustBeInActiveZone = 0x200,
        AllowOffLot = 0x400,
        TestForSimCollisions = 0x800,
        CheckRouteGoalCompatibility = 0x1000,
        UseAlternativeFootprint = 0x2000,
        IgnoreAllObjects = 0x4000,
        Valid = 0x8000,
        e64 = 0x10000,
        MustBeInBounds = 0x20000,
        SnapToGroundAlways = 0x40000,
        CheckCompositors = 0x80000,
        SkipSelectable = 0x100000,
        TestPositionAndOrientation = 0x200000,
        NormalPlacement = 0x400000,
        CheckLos = 0x800000,
        RotateToFaceTestPosition = 0x1000000,
        TestForWater = 0x2000000,
        CheckSimpOverlapInWorld = 0x4000000,
        AllowFlammable = 0x8000000
    }
}
