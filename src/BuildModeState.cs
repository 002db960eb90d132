/*
 * Runs build mode for a single lot. Startup resolves the lot from the assigned Lot, then from the
 * selected Sim's build/buy lot, then from the first editable lot. If the lot fails validation,
 * Startup queues an error dialog, switches to live mode and records the failure so that Shutdown
 * skips the controller teardown. Otherwise it loads and shows BuildController for that lot.
 * Shutdown tears the session down, but when TransitionToBuyMode has been set it skips
 * ExitBuildBuyMode and leaves the lot's cheat flag alone, so the session carries over into buy
 * mode.
 */
using System;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.UI.Controller;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace.Enums;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay
{
	public class BuildModeState : BuildBuyModeStateBase
	{
		/// <summary>
		/// The lot to edit, which may be set before Startup. Startup replaces it with the resolved
		/// lot, Shutdown reads it to clear the cheat flag, and Shutdown then sets it to null.
		/// </summary>
		private Lot mLot;
		/// <summary>
		/// Set from outside through TransitionToBuyMode and reset by every Startup. When it is
		/// true, Shutdown leaves ExitBuildBuyMode and BuildBuyOnThisLotCheatEnabled untouched.
		/// </summary>
		private bool mbTransitioningToBuyMode = false;
		/// <summary>
		/// True only when Startup failed validation. Shutdown then skips hiding and unloading
		/// BuildController, because it was never loaded.
		/// </summary>
		private bool mbFailedToEnter = false;
		/// <summary>
		/// Extra setup data. After the controller loads, it is passed to
		/// BuildController.ProcessOptionalSetupArg, but only when it is non-null.
		/// </summary>
		private EventArgs mOptionalArgs = null;

		public Lot Lot
		{
			get { return mLot; }
			set { mLot = value; } 
		}

		public EventArgs OptionalArgs
		{
			get
			{
				return mOptionalArgs;
			}
			set
			{
				mOptionalArgs = value;
			}
		}

		public BuildModeState()
			:
			base(InWorldState.SubState.BuildMode, "Build Mode")
		{
		}

		public bool TransitionToBuyMode
		{
			get { return mbTransitioningToBuyMode; }
			set { mbTransitioningToBuyMode = value; }
		}

		public override void Startup()
		{
			base.Startup();

			mbTransitioningToBuyMode = false;
			mbFailedToEnter = false;

			Lot buildBuyLot = mLot;

			// Only an explicitly assigned lot becomes the active lot here. Lots found by the
			// fallbacks below are not made active.
			if (buildBuyLot != null)
			{
				LotManager.ActiveLot = buildBuyLot;
			}

			// No lot specified.
			if (buildBuyLot == null)
			{
				// Default to the active sim's lot.
				Sim activeActor = PlumbBob.SelectedActor;

				if ( activeActor != null )
				{
					buildBuyLot = LotManager.GetBuildBuyLot( activeActor );
				}
			}

			// No sim active.
			if ( buildBuyLot == null )
			{
				// There is no current lot to use, see if any other lot is editable.
				foreach ( Lot q in LotManager.AllLots )
				{
					if ( q.IsEditable )
					{
						buildBuyLot = q;
						break;
					}
				}
			}

			string failReason = null;
			// IsBuildBuyValid fills failReason, which is appended to the localization key. The
			// dialog is queued as a simulator task instead of being shown inside Startup.
			if ( false == IsBuildBuyValid( buildBuyLot, ref failReason, false ) )
			{
				if ( failReason != null )
				{
					Simulator.AddObject(new OneShotFunctionTask(() =>
					{
						SimpleMessageDialog.Show(null, Responder.Instance.LocalizationModel.LocalizeString("Ui/Feedback/BuildBuy/Errors:EntryFailed" + failReason));
					}));
				}

				GameStates.TransitionToLiveMode();

				// The failure flag is set after the transition request is made. Shutdown reads it
				// to decide how much to undo.
				mbFailedToEnter = true;

				return;
			}

			// BuildController.cs UpdateCursor() will set the correct cursor later, but it's too
			// late to prevent a flash from the default cursor to the window cursor.
			UIManager.SetOverrideCursor(0x1003u);

			AudioManager.MusicMode = Core.MusicMode.Build;

			BuildController.Load(buildBuyLot.LotId);
			BuildController.Show();

			if(mOptionalArgs != null)
			{
				BuildController.ProcessOptionalSetupArg(mOptionalArgs);
			}

			// The resolved lot is stored so that Shutdown can reset its cheat flag. This covers
			// lots chosen by the fallbacks as well.
			mLot = buildBuyLot;

			WindowBase topWindow = UIManager.GetUITopWindow();
			if (topWindow != null)
			{
				// This window is made visible on entry, and Shutdown hides the same child ID
				// again.
				WindowBase uiButtonWindow = topWindow.GetChildByID(0x0372D510u, true);
				uiButtonWindow.Visible = true;
			}
		}

		public override void Shutdown()
		{
			if ( mLot == null )
			{
				Sim activeActor = PlumbBob.SelectedActor;
				LotManager.GetBuildBuyLot( activeActor );
			}

		    if (!mbFailedToEnter)
		    {
		        // ExitBuildBuyMode runs only when leaving for something other than buy mode. A
		        // progress cursor is shown while it runs.
		        if (!mbTransitioningToBuyMode)
		        {
		            ProgressDialog.ShowCursorOnly();
		            UserToolUtils.OnClose();
		            LotManager.ExitBuildBuyMode();
		            ProgressDialog.Close();
		        }
		        BuildController.Hide();
		        BuildController.Unload();
		        // All three price scales go back to 1 so that any scaling set during the session
		        // does not persist.
		        UserToolUtils.SetBuildModePriceScale(1f);
		        UserToolUtils.SetBuyModePriceScale(1f);
		        UserToolUtils.SetElectronicsPriceScale(1f);
		    }

			if ( mLot != null )
			{
				if ( false == mbTransitioningToBuyMode )
				{
					mLot.BuildBuyOnThisLotCheatEnabled = false;
				}
			}

			SceneMgrWindow iewScreen = UIManager.GetSceneWindow();
			if (iewScreen != null)
			{
				// The scene window resumes forwarding events to the game. This happens even after
				// a failed entry.
				iewScreen.StartForwardingEventsToGame();
			}

			mLot = null;

			WindowBase topWindow = UIManager.GetUITopWindow();
			if( topWindow != null )
			{
				WindowBase uiButtonWindow = topWindow.GetChildByID( 0x0372D510u, true );
				uiButtonWindow.Visible = false;
			}

			base.Shutdown();
		}

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
		}

		public override void UpdateReturnState(InWorldState.SubState stateID)
		{
			// Only EditTown and LiveMode are recorded as return states. Any other ID leaves
			// mReturnState unchanged.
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
