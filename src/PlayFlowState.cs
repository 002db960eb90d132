/*
 * Runs the map play-flow sub-state. Startup places the required venues, closes any active loading
 * screen, hides the border treatments, sets the map music and loads PlayFlowController. It then
 * runs OnModelInitComplete at once if PlayFlowModel is already initialized, or subscribes it to
 * the model's init event. That handler detaches itself and, during a world move, triggers the
 * moving arrival and clears the move flags. Shutdown clears IsNewGame, unloads the controller and
 * detaches the handler.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.CAS;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay
{
	public class PlayFlowState : InWorldSubState
	{
		public PlayFlowState()
			:
			base(InWorldState.SubState.PlayFlow, "Play Flow")
		{
		}

		public override void Startup()
		{
			// Venues are placed before the loading screen closes and before base.Startup.
			this.PlaceRequiredEPVenues();

			// Close the loading screen if it's already active.
			if (LoadingScreenController.IsActiveAndNotShuttingDown())
			{
				GameUtils.EnableSceneDraw(true);
				LoadingScreenController.Unload();
			}

			base.Startup();

			UIManager.BlackBackground(false);
			Sims3.UI.Hud.BorderTreatmentsController.Hide();
			AudioManager.MusicMode = Core.MusicMode.Map;

			Sims3.UI.GameEntry.PlayFlowController.Load();
			CASExitLoadScreen.Close();

			EdgeScrollCheck();
			InWorldSubState.OpportunityDialogCheck();
			PlaceLotWizardCheck();

			// We know we'll need this eventually, so we get it started right away.
			PlayFlowModel playFlowModel = PlayFlowModel.Singleton;
			if (playFlowModel.IsInitialized)
			{
				OnModelInitComplete(PlayFlowStartupState.kPlayFlowStartupInSims3);
			}
			else
			{
				// Removing the handler before adding it keeps a repeated Startup from subscribing
				// it twice.
				playFlowModel.OnModelInitComplete -= OnModelInitComplete;
				playFlowModel.OnModelInitComplete += OnModelInitComplete;
			}
		}

		public override void Shutdown()
		{
			Gameflow.RecalculateGameSpeed();
			Sims3.UI.Hud.BorderTreatmentsController.Show();

			GameStates.IsNewGame = false;
			Sims3.UI.GameEntry.PlayFlowController.Unload();

			// The music is reset only when no next in-world sub-state is set.
			if (GameStates.NextInWorldStateId == InWorldState.SubState.None)
			{
				AudioManager.MusicMode = Core.MusicMode.None;
			}

			// Detaches the handler in case the model finished no initialization while this state
			// was active.
			PlayFlowModel.Singleton.OnModelInitComplete -= this.OnModelInitComplete;

			base.Shutdown();
		}

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
		}

		public override bool OnTriggerDown(UITriggerEventArgs eventArgs)
		{
			bool returnValue = false;

			uint triggerCode = eventArgs.TriggerCode;
			return returnValue;
		}

		/// <summary>
		/// Runs either directly from Startup or as the init event, and detaches itself either way.
		/// A move's arrival gets the bin ID and the saved flag, and both move flags are then
		/// cleared so that the arrival triggers only once.
		/// </summary>
		public void OnModelInitComplete(PlayFlowStartupState startupState)
		{
			PlayFlowModel.Singleton.OnModelInitComplete -= this.OnModelInitComplete;

			if (GameStates.IsMovingWorlds)
			{
				Sims3.UI.GameEntry.PlayFlowController.Singleton.TriggerMovingArrival(GameStates.MovingBinID, GameStates.WasMovingWorldSaved);

				GameStates.IsMovingWorlds = false;
				GameStates.WorldMoveRequested = false;
			}
		}
	}
}
