namespace Sims3.Gameplay.Opportunities
{
    // Which side of a photograph event must be on the opportunity's lot; 0 (unset) means either.
    public enum ObjectOnLotType : ulong
    {
        ObjectSourceOnly = 1,
        ObjectTargetOnly = 2,
        ObjectSourceAndTarget = 3
    }
}
