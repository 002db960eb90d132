// Stand-in for the engine UI's CAS design tool: whether it is active and its own undo/redo history.
namespace Sims3.UI.Hud
{
    /// <summary>
    /// Counts undo and redo steps; Do empties redo, and Undo or Redo moves one available step.
    /// </summary>
    public class CASCompositorController
    {
        private static readonly CASCompositorController sInstance = new CASCompositorController();

        public static CASCompositorController Instance
        {
            get { return sInstance; }
        }

        public bool DesignModeToolActive { get; set; }
        public int UndoSteps { get; private set; }
        public int RedoSteps { get; private set; }

        public void Do()
        {
            UndoSteps++;
            RedoSteps = 0;
        }

        public void Undo()
        {
            if (UndoSteps > 0)
            {
                UndoSteps--;
                RedoSteps++;
            }
        }

        public void Redo()
        {
            if (RedoSteps > 0)
            {
                RedoSteps--;
                UndoSteps++;
            }
        }
    }
}
