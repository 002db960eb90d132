// Stand-in for the engine UI's edit-town selection callback: which bin item is selected, and from where.
namespace Sims3.UI.GameEntry
{
    public enum InfoSource
    {
        Bin,
        Map,
        World
    }

    public delegate void EditTownItemSelection(UIBinInfo selected, InfoSource source);
}
