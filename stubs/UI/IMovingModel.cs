// Stand-in for the engine UI's household move model.
namespace Sims3.UI
{
    public interface IMovingModel
    {
        bool HouseholdIsSource(ulong householdId);
        bool SourceIsSelectedHousehold();
        int GetHouseholdBuyingPowerFunds(bool isSource);
    }
}
