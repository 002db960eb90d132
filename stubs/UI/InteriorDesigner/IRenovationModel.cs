// Stand-in for the engine UI's view of an interior design renovation: its funds, inventory, requirements and panel labels.
using System.Collections.Generic;
using Sims3.UI.Hud;

namespace Sims3.UI.InteriorDesigner
{
    public interface IRenovationModel
    {
        int AvailableFunds { get; }
        IInventory FamilyInventory { get; }
        List<IRequirementModel> GetRequirements();
        string GetLabelText(Labels label);
        bool IsLotInValidState();
        void UserClickedOnRenovationWindow();
    }
}
