/*
 * Music modes numbered from 0 in declaration order, covering game screens and travel destinations;
 * None, the default, is zero.
 */
namespace Sims3.Gameplay.Core
{
    public enum MusicMode
    {
        None,
        Theme,
        Load,
        CAS,
        Build,
        Buy,
        Map,
        EditTown,
        Flyby,
        TravelChina,
        TravelEgypt,
        TravelFrance,
        InGameStore,
        TravelUniversity,
        TravelFuture
    }
}
