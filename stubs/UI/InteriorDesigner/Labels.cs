// Stand-in for the engine UI's interior designer panel labels, whose text the renovation model supplies.
namespace Sims3.UI.InteriorDesigner
{
    public enum Labels
    {
        Title,
        JobInteractionName,
        Executive,
        Client,
        ClientName,
        Budget,
        BudgetAmount,
        Fee,
        FeeAmount,
        Balance,
        Remaining
    }
}
