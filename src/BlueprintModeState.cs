using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.UI;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay
{
	/// <summary>
	/// Blueprint placement sub-state. It follows the same lot selection and teardown as buy mode,
	/// and adds a buy-mode flag.
	/// </summary>
	public class BlueprintModeState : BuildBuyModeStateBase
	{
		Lot mLot;
		bool mbTransitioningToBuildBuyMode;
		bool mbIsBuyMode;
		bool mbFailedToEnter;
		public Lot Lot
		{
			get { return mLot; }
			set { mLot = value; }
		}

		public bool IsBuyMode
		{
			get { return mbIsBuyMode; }
			set { mbIsBuyMode = value; }
		}

		public bool TransitionToBuildBuyMode
		{
			get { return mbTransitioningToBuildBuyMode; }
			set { mbTransitioningToBuildBuyMode = value; }
		}

		public BlueprintModeState() :
		base(InWorldState.SubState.BlueprintMode, "Blueprint Mode")
		{
		}

		public override void Startup()
		{
			base.Startup();

			mbTransitioningToBuildBuyMode = false;
			mbFailedToEnter = false;

			// Lot choice order: a lot set through the Lot property, then the selected sim's
			// build/buy lot, then the first editable lot.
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
			// myLot can be null here; the validity check must reject that before myLot.LotId is
			// read below.
			if (!InWorldSubState.IsBuildBuyValid(myLot, ref failReason, false))
			{
				if (failReason != null)
				{
					ShowEntryFailedDialog(failReason);
				}

				GameStates.TransitionToLiveMode();
				// Tells Shutdown that BlueprintController was never loaded, so it is neither
				// hidden nor unloaded.
				mbFailedToEnter = true;

				return;
			}

			UIManager.SetOverrideCursor(0x1003);

			AudioManager.MusicMode = MusicMode.Buy;
			BlueprintController.Load(myLot.LotId);

			BlueprintController.Show();	
			// Applied after Show; mbIsBuyMode must be set through IsBuyMode before Startup to take
			// effect.
			BlueprintController.SetIsBuyMode(mbIsBuyMode);

			// Only set on success, so a null mLot in Shutdown means entry failed or no lot was
			// stored.
			this.mLot = myLot;

			// open our toolbox
			WindowBase uiTopWindow = UIManager.GetUITopWindow();
			if (uiTopWindow != null)
			{
				WindowBase toolBox = uiTopWindow.GetChildByID(0x0372D510, true);
				toolBox.Visible = true;
			}
		}

		private static void ShowEntryFailedDialog(string failReason)
		{
			Simulator.AddObject(new OneShotFunctionTask(
				delegate
				{
					SimpleMessageDialog.Show(null, Responder.Instance.LocalizationModel.LocalizeString("Ui/Feedback/BuildBuy/Errors:EntryFailed" + failReason));
				}
				)
			);
		}

		public override void Shutdown()
		{
			if (mLot == null) 
			{
				// if we're coming from Live mode by cheating, we need to initialize our engaged lot
				LotManager.GetBuildBuyLot(PlumbBob.SelectedActor);
			}

			if (mbFailedToEnter == false)
			{
				// Going on to build/buy keeps the lot engaged, so ExitBuildBuyMode is skipped.
				if (mbTransitioningToBuildBuyMode == false)
				{
					ProgressDialog.ShowCursorOnly();
					UserToolUtils.OnClose();

					LotManager.ExitBuildBuyMode();
					ProgressDialog.Close();
				}

				BlueprintController.Hide();
				BlueprintController.Unload();
			}

			// The cheat flag survives only when going straight on to build/buy mode.
			if ((mLot != null) && (mbTransitioningToBuildBuyMode == false))
			{
				// need to turn off override cheat here, b/c we're not going on to build/buy mode
				mLot.BuildBuyOnThisLotCheatEnabled = false;
			}

			SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
			if (sceneWindow != null)
			{
				sceneWindow.StartForwardingEventsToGame();
			}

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
		/// Only edit town and live mode become return states; other ids leave it unchanged.
		/// </summary>
		public override void UpdateReturnState(InWorldState.SubState stateID)
		{
			switch (stateID)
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
