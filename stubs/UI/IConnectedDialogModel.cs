// Stand-in for the engine UI's connected-features dialog model (online friends).
using Sims3.SimIFace;

namespace Sims3.UI
{
    public interface IConnectedDialogModel
    {
        void RequestFriendsList(long nucleusID, uint startIndex, uint maxResults, CRFRIENDSTATUS_SEARCH searchType, CRFRIENDSEARCH_SORT_FILTER sortType, bool isAscending, FunctionWithParam callback);
    }
}
