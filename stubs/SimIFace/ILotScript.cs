// Stand-in for the engine's hold on a lot's script object: the engine finds a lot by its id and tells it its type, when an
// object comes onto it or leaves it, and which of its rooms and levels an object stands in.
namespace Sims3.SimIFace
{
    public interface ILotScript
    {
        ulong LotId { get; }

        void AddObjectToLot(ObjectGuid objectId);

        void RemoveObjectFromLot(ObjectGuid objectId, bool destructed);

        void OnLotTypeChanged(LotType lotType);

        void SetRoomAndLevel(ObjectGuid objectId, int roomId, int level, int previousRoomId, ILotScript previousLot);
    }
}
