// Stand-in for the engine's RouteScorerType: the kinds of route destination scorers.
namespace Sims3.SimIFace
{
    public enum RouteScorerType
    {
        Radial = 0,
        Outdoor = 1
    }
}
