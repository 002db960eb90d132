// Stand-in for the engine UI's career selection model: the screen's view of the gameplay model that implements it.
using System.Collections.Generic;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    public interface ICareerSelectionModel
    {
        List<IOccupationEntry> CareerSelectionEntries { get; }

        void CareerSelected(IOccupationEntry career);
    }
}
