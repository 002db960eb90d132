using System;

using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay
{
	/// <summary>
	/// Game sub-state that opens buy mode on one lot. Startup picks the lot, Shutdown tears down
	/// the controller and lot state unless entry failed.
	/// </summary>
	public class BuyModeState : BuildBuyModeStateBase
	{		
		Lot mLot;
		bool mbTransitioningToBuildMode;
		/// <summary>
		/// Set by the caller before Startup; handed to the buy controller once it is loaded and
		/// shown.
		/// </summary>
		System.EventArgs mOptionalArgs;   // store command line arg
		private bool mbFailedToEnter;
		public Lot Lot
		{
			get { return mLot; }
			set { mLot = value; }
		}

		public System.EventArgs OptionalArgs
		{
			get { return mOptionalArgs; }
			set { mOptionalArgs = value; }
		}

		public bool TransitionToBuildMode
		{
			get { return mbTransitioningToBuildMode; }
			set { mbTransitioningToBuildMode = value; }
		}

		public BuyModeState()
			: base(InWorldState.SubState.BuyMode, "Buy Mode")
		{
		}

		public override void Startup()
		{
			base.Startup();

			mbTransitioningToBuildMode = false;
			mbFailedToEnter = false;

			// Lot choice order: a lot set through the Lot property, then the selected sim's
			// build/buy lot, then the first editable lot in LotManager.AllLots.
			Lot myLot = mLot;

			// set our active lot
			if (myLot != null)
				LotManager.ActiveLot = myLot;

			// if we're coming from live mode via cheat, we passed the lot.
			// if we're coming from normal live mode, use the player's current lot.
			if (myLot == null)
			{
				Sim playerActiveSim = PlumbBob.SelectedActor;
				if (playerActiveSim != null)
				{
					myLot = LotManager.GetBuildBuyLot(playerActiveSim);
				}
			}

			// -- if we were neither passed a lot, or weren't able to get one,
			// -- use the first editable lot that we can
			if (myLot == null)
			{
				foreach (Lot lot in LotManager.AllLots)
					if (lot.IsEditable)
					{
						myLot = lot;
						break;
					}
			}

			string failReason = null;
			// myLot may still be null here; IsBuildBuyValid decides on it, so nothing after this
			// check dereferences a null lot.
			if (!InWorldSubState.IsBuildBuyValid(myLot, ref failReason, false))
			{
				if (failReason != null)
				{
					// failReason may stay null even on failure, in which case live mode is
					// re-entered with no dialog.
					ShowEntryFailedDialog(failReason);
				}

				GameStates.TransitionToLiveMode();
				// Marks the failed entry so Shutdown skips hiding and unloading a controller that
				// was never loaded.
				mbFailedToEnter = true;

				return;
			}

			UIManager.SetOverrideCursor(0x1003);

			AudioManager.MusicMode = MusicMode.Buy;
			BuyController.Load(myLot.LotId);
			BuyController.Show();

			// Setup optional states and commands if there were any passed in to the entry action
			if (mOptionalArgs != null)
			{
				// Must follow Load and Show so the optional setup arguments act on a loaded
				// controller.
				BuyController.ProcessOptionalSetupArg(mOptionalArgs);
			}

			// Kind of hacky, but do we need to enter any optional restriction controls?
			BuildBuyRestrictionEventArgs restriction = mOptionalArgs as BuildBuyRestrictionEventArgs;
			

			// Stored only after a successful entry, so Shutdown's null check tells whether this
			// state ever owned a lot.
			mLot = myLot;

			// Finally, open our toolbox
			WindowBase uiTopWindow = UIManager.GetUITopWindow();
			if (uiTopWindow != null)
			{
				WindowBase toolBox = uiTopWindow.GetChildByID(0x0372D510, true);
				toolBox.Visible = true;
			}
		}

		private static void ShowEntryFailedDialog(string failReason)
		{
			// The dialog runs as a one-shot simulator task, not from inside Startup, which is in
			// the middle of a state transition.
			Simulator.AddObject(new OneShotFunctionTask(
				delegate
				{
					// The localization key is the fixed prefix with failReason appended to it.
					SimpleMessageDialog.Show(null, Responder.Instance.LocalizationModel.LocalizeString("Ui/Feedback/BuildBuy/Errors:EntryFailed" + failReason));
				}
				)
			);
		}

		public override void Shutdown()
		{
			// A null lot here means Startup failed or no lot was stored; the selected sim's
			// build/buy lot is looked up again.
			if ( mLot == null) 
			{
				// if we're coming from Live mode by cheating, we need to initialize our engaged lot
				LotManager.GetBuildBuyLot(PlumbBob.SelectedActor);
			}

			if (mbFailedToEnter == false)
			{
				// When going on to build mode the lot stays in build/buy, so ExitBuildBuyMode and
				// the close dialog are skipped.
				if (mbTransitioningToBuildMode == false)
				{
					ProgressDialog.ShowCursorOnly();
					UserToolUtils.OnClose();

					LotManager.ExitBuildBuyMode();
					ProgressDialog.Close();
				}

				BuyController.Hide();
				BuyController.Unload();
			}

			// The per-lot cheat flag is kept while handing over to build mode and cleared on any
			// other exit.
			if ((mLot != null) && (mbTransitioningToBuildMode == false))
			{
				// need to turn off override cheat here, b/c we're not going on to build mode
				mLot.BuildBuyOnThisLotCheatEnabled = false;
			}

			SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
			if (sceneWindow != null)
			{
				sceneWindow.StartForwardingEventsToGame();
			}

			// Cleared so a later Startup does not reuse this lot unless the caller sets Lot again.
			mLot = null;
		
			WindowBase uiTopWindow = UIManager.GetUITopWindow();
			if (uiTopWindow != null)
			{
				WindowBase toolBox = uiTopWindow.GetChildByID(0x0372D510, true);
				toolBox.Visible = false;
			}

			base.Shutdown();
		}

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
		}

		/// <summary>
		/// Only edit town and live mode are taken as return states; any other id leaves
		/// mReturnState unchanged.
		/// </summary>
		public override void UpdateReturnState(InWorldState.SubState stateID)
		{				
			switch ( stateID )
			{
				case InWorldState.SubState.EditTown:
					mReturnState = InWorldState.SubState.EditTown;
					break;

				case InWorldState.SubState.LiveMode:
					mReturnState = InWorldState.SubState.LiveMode;
					break;
			}
		}
	}
}
