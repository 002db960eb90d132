/*
 * Sets up the shared game state around every CAS substate. Startup closes popup options, turns map
 * tags off, locks game speed at normal, switches music to CAS, calls Audio.PauseGroup with false
 * for the Vox group and hides border treatments. Shutdown deactivates CASLogic if it exists, turns
 * map tags back on and shows border treatments again. Undo and Redo triggers go to the design-mode
 * compositor when its tool is active, and otherwise to CASLogic.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.Gameplay
{
    public class CASModeState : InWorldSubState
    {
        public CASModeState(InWorldState.SubState state, string stateName) : base(state, stateName)
        {
        }

        public override void Startup()
        {
            base.Startup();
            PopupMenu.CloseOptions();
            MapTagController.Instance.MapTagsActive = false;
            Gameflow.LockGameSpeed(Gameflow.GameSpeed.Normal);
            AudioManager.MusicMode = MusicMode.CAS;
            Audio.PauseGroup((uint)AudioGroup.Vox, false);
            BorderTreatmentsController.Hide();
        }

        public override void Shutdown()
        {
            // CASLogic.Instance may be null, so Deactivate runs only when an instance exists.
            CASLogic singleton = CASLogic.Instance;
            if (singleton != null)
            {
                singleton.Deactivate();
            }

            MapTagController.Instance.MapTagsActive = true;
            // Music is cleared only when the next in-world state id casts to 0; for any other id
            // the music is left for that state to set.
            if ((int)GameStates.NextInWorldStateId == 0)
            {
                AudioManager.MusicMode = MusicMode.None;
            }

            BorderTreatmentsController.Show();
            base.Shutdown();
        }

        public override bool OnTriggerDown(UITriggerEventArgs eventArgs)
        {
            switch ((GameStateTriggerCode)eventArgs.TriggerCode)
            {
                case GameStateTriggerCode.Undo:
                    Undo();
                    return true;
                case GameStateTriggerCode.Redo:
                    Redo();
                    return true;
                // The video recorder trigger is reported as handled but does nothing here.
                case GameStateTriggerCode.ToggleVideoRecorder:
                    return true;
                // Any other trigger code returns false, so this state leaves it unhandled.
                default:
                    return false;
            }
        }

        public override void LoadUI() { }
        public override void UnloadUI() { }

        private void Redo()
        {
            // With no CASController.Singleton, Redo does nothing, and plays no sound.
            if (CASController.Singleton != null)
            {
                // An active design-mode tool takes precedence, and its own Redo runs without the
                // ui_redo sound.
                if (CASCompositorController.Instance.DesignModeToolActive)
                {
                    CASCompositorController.Instance.Redo();
                }
                else if (CASController.Singleton.RedoEnabled)
                {
                    CASLogic.GetSingleton().RequestRedo();
                    Audio.StartSound("ui_redo");
                }
            }
        }

        private void Undo()
        {
            if (CASController.Singleton != null)
            {
                if (CASCompositorController.Instance.DesignModeToolActive)
                {
                    CASCompositorController.Instance.Undo();
                }
                else if (CASController.Singleton.UndoEnabled)
                {
                    CASLogic.GetSingleton().RequestUndo();
                    Audio.StartSound("ui_undo");
                }
            }
        }

        private void DebugFacialAnimation()
        {
            CASLogic.GetSingleton().ToggleFacialAnimation();
        }
    }
}
