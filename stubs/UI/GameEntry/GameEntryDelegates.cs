// Stand-in for the engine UI's game-entry callbacks: sim points changed, the bins changed or got an item, the play flow model is ready.
using System.Collections.Generic;

namespace Sims3.UI.GameEntry
{
    public delegate void UpdateSimPointsCallback();

    public delegate void UpdateBinDelegate(List<UIBinInfo> binInfos);

    public delegate void AddExportBinItem(UIBinInfo binInfo);

    public delegate void ModelInitCompleteDelegate(PlayFlowStartupState startupState);
}
