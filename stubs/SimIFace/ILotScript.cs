// Stand-in for the engine's hold on a lot's script object: the engine finds a lot by its id and tells it when an object comes onto it or leaves it.
namespace Sims3.SimIFace
{
    public interface ILotScript
    {
        ulong LotId { get; }

        void AddObjectToLot(ObjectGuid objectId);

        void RemoveObjectFromLot(ObjectGuid objectId, bool destructed);
    }
}
