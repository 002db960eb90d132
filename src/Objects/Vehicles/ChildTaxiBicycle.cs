/*
 * Defines a single-use child taxi bicycle: the driver is taken off when a route ends, and the bike
 * is destroyed when released.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles;
public class ChildTaxiBicycle : BaseChildBicycle
{
    [Tunable]
    private static CarTunables kCarTuning = new CarTunables();

    public override CarTunables CarTuning => kCarTuning;

    /// <summary>
    /// Takes the driver off every time a route ends, whether or not it succeeded or reached its
    /// destination.
    /// </summary>
    public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
    {
        GetOut(base.Driver);
    }

    /// <summary>
    /// Destroys the bike right after the base release, so a taxi bike does not remain once it is
    /// released.
    /// </summary>
    protected override void Release(bool fadeOut)
    {
        base.Release(fadeOut);
        Destroy();
    }
}
