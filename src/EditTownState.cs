/*
 * Runs the edit-town sub-state. Startup notifies seasons when they are enabled, sets the music,
 * runs user tool 200, hides the border treatments, pauses the game and loads EditTownController.
 * It then triggers lessons, removes households that have no guardian and closes the CAS exit load
 * screen. Shutdown unloads the controller and recalculates game speed. The music reset, the career
 * fix-up and the seasons exit run only when no next in-world sub-state is set. WillExit decides
 * whether leaving is allowed, asking about the clipboard or about saving as needed.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.CAS;
using Sims3.UI.CAS;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay
{
	public class EditTownState : InWorldSubState
	{
		public EditTownState()
			:
			base(InWorldState.SubState.EditTown, "Edit Town")
		{
		}

		public override void Startup()
		{
			base.Startup();

			if( SeasonsManager.Enabled )
			{
				SeasonsManager.OnEnterEditTown();
			}

			AudioManager.MusicMode = Core.MusicMode.EditTown;

			UserToolUtils.UserToolGeneric( 200u, new ResourceKey( 0x0UL, 0x0u, 0x0u ) );

			Sims3.UI.Hud.BorderTreatmentsController.Hide();

			// The game stays paused while editing the town. Shutdown calls
			// Gameflow.RecalculateGameSpeed instead of unpausing.
			GameUtils.Pause();

			PlaceLotWizardCheck();

			Sims3.UI.GameEntry.EditTownController.Load();

			Tutorialette.TriggerLesson( Lessons.EditTown, null );
			Tutorialette.TriggerLesson( Lessons.PlacingNewVenues, null );

			// Households left without a guardian are destroyed each time edit town is entered.
			Household.DestroyHouseholdsWithoutGuardians();

			CASExitLoadScreen.Close();

			EdgeScrollCheck();
			InWorldSubState.OpportunityDialogCheck();
		}

		public override void Shutdown()
		{
			base.Shutdown();

			Sims3.UI.GameEntry.EditTownController.Unload();
			Gameflow.RecalculateGameSpeed();

			Sims3.UI.Hud.BorderTreatmentsController.Show();

			// The music reset, the career fix-up and the seasons exit run only when leaving the
			// in-world states altogether, not when switching to another sub-state.
			if (GameStates.NextInWorldStateId == InWorldState.SubState.None)
			{
				AudioManager.MusicMode = Core.MusicMode.None;

				ActiveCareer.ActiveCareer.FixUpActiveCareers();

				if (SeasonsManager.Enabled)
				{
					SeasonsManager.OnExitEditTown();
				}
			}
		}

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
		}

		public override bool WillExit
		{
			get
			{
				// The clipboard prompt is skipped when moving to build, buy or full CAS, because
				// of short-circuit evaluation. For example, with a next state of LiveMode, a false
				// prompt result blocks the exit, while a true result allows it because the next
				// state is not None.
				if(
					(
							GameStates.NextInWorldStateId != InWorldState.SubState.BuildMode &&
							GameStates.NextInWorldStateId != InWorldState.SubState.BuyMode &&
							GameStates.NextInWorldStateId != InWorldState.SubState.CASFullMode
					) &&
					!Sims3.UI.GameEntry.EditTownController.PromptForNonEmptyClipboard() 
				)
				{
					return false;
				}

				// When there is no next sub-state (None), leaving also depends on
				// InWorldState.PromptedSave.
				return ( GameStates.NextInWorldStateId != InWorldState.SubState.None || InWorldState.PromptedSave() );
			}
		}

		public override bool OnTriggerDown(UITriggerEventArgs eventArgs)
		{
			// Returns false when no EditTownController instance exists; otherwise it returns the
			// controller's result.
			return ( Sims3.UI.GameEntry.EditTownController.Instance != null && Sims3.UI.GameEntry.EditTownController.Instance.OnTriggerDown( eventArgs ) );
		}

		public override void UpdateReturnState(InWorldState.SubState stateID)
		{
			// Only PlayFlow and LiveMode are recorded; any other ID leaves mReturnState unchanged.
			switch ( stateID )
			{
				case InWorldState.SubState.PlayFlow:
					mReturnState = InWorldState.SubState.PlayFlow;
					break;

				case InWorldState.SubState.LiveMode:
					mReturnState = InWorldState.SubState.LiveMode;
					break;
			}
		}
	}
}
