/*
 * Internal contract that exposes a read-only home Lot for the implementing object.
 */
namespace Sims3.Gameplay.Core
{
    internal interface IHasLotHome
    {
        Lot LotHome { get; }
    }
}
