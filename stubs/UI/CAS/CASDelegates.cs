// Stand-in for the engine UI's CAS callbacks: the sim (or its face) was randomized, undo or redo was picked.
namespace Sims3.UI.CAS
{
    public delegate void SimRandomizedDelegate();

    public delegate void UndoRedoSelected();
}
