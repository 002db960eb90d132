/*
 * Shows a modal dialog when a script throws. DisplayScriptError pauses the game, fills the
 * captions from a ScriptError, and then loops, yielding, until a button click or the default
 * behavior sets mNextAction. It then resets, deletes, resets all of a type or disables scripts,
 * and finally unpauses, pops the modal and resets the window. The click handlers only record an
 * action and unpause; the waiting loop does the work. When the caller cannot yield, the error is
 * only logged and false is returned, and SetDefaultAction lets a string pick an action to run
 * without waiting.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Environment = System.Environment;

namespace Sims3.Gameplay.UI
{
	public class ScriptErrorWindow : Window, IScriptErrorWindow
	{
		/// <summary>
		/// Child control IDs that Init looks up; they must match the window layout.
		/// </summary>
		private const int DISPLAY_TEXT = 0x1;

		private const int RESETSIM_BUTTON = 0x2;

		private const int DELETE_BUTTON = 0x3;

		private const int ZOOMTO_BUTTON = 0x4;

		private const int RESETALLOFTYPE_BUTTON = 0x5;

		private const int SIMNAME_TEXT = 0x6;

		private const int OBJECTNAME_TEXT = 0x7;

		private const int HEADER_TEXT = 0x8;

		private const int DISABLESCRIPT_BUTTION = 0x9;

		private const int PRINTFULLERROR_BUTTON = 0xA;

		private Button mResetSimButton;

		private Button mDeleteButton;

		private Button mZoomToObjectButton;

		private Button mResetAllObjectsOfSameType;

		private Text mExceptionText;

		private Text mSimText;

		private Text mObjectText;

		/// <summary>
		/// Written by the click handlers and read by the DisplayScriptError loop; kNone means keep
		/// waiting.
		/// </summary>
		private ScriptErrorWindow.NextAction mNextAction;

		private ScriptError mScriptError;

		private Text mHeaderText;

		private Button mDisableScriptButton;

		private Button mPrintFullErrorButton;

		private ScriptErrorWindow.DefaultBehavior mDefaultBehavior;

		/// <summary>
		/// Passed to every ScriptError built here; the constructor sets it to -1.
		/// </summary>
		public int mRecursionDepth;

		public ScriptErrorWindow(uint winHandle) : base(winHandle)
		{
			mDefaultBehavior = ScriptErrorWindow.DefaultBehavior.kDisplayDialog;
			mRecursionDepth = -1;
		}

		/// <summary>
		/// Expects all ten children to exist with these types, since the results of the as casts
		/// are used without checks; ResetWindow then hides the window and sets the placeholder
		/// captions.
		/// </summary>
		public override void Init()
		{
			mExceptionText = (base.GetChildByID(DISPLAY_TEXT, false) as Text);
			mResetSimButton = (base.GetChildByID(RESETSIM_BUTTON, false) as Button);
			mDeleteButton = (base.GetChildByID(DELETE_BUTTON, false) as Button);
			mZoomToObjectButton = (base.GetChildByID(ZOOMTO_BUTTON, false) as Button);
			mResetAllObjectsOfSameType = (base.GetChildByID(RESETALLOFTYPE_BUTTON, false) as Button);
			mSimText = (base.GetChildByID(SIMNAME_TEXT, false) as Text);
			mObjectText = (base.GetChildByID(OBJECTNAME_TEXT, false) as Text);
			mHeaderText = (base.GetChildByID(HEADER_TEXT, false) as Text);
			mDisableScriptButton = (base.GetChildByID(DISABLESCRIPT_BUTTION, false) as Button);
			mPrintFullErrorButton = (base.GetChildByID(PRINTFULLERROR_BUTTON, false) as Button);
			mResetSimButton.Click += OnResetSimButtonClick;
			mDeleteButton.Click += OnDeleteButtonClick;
			mZoomToObjectButton.Click += OnZoomToButtonClick;
			mResetAllObjectsOfSameType.Click += OnResetAllOfTypeClick;
			mDisableScriptButton.Click += OnDisableScriptClick;
			mPrintFullErrorButton.Click += OnPrintFullErrorClick;
			ResetWindow();
		}

		/// <summary>
		/// When the game is not paused, the window is reset first, which also clears mNextAction
		/// before kResetSim is stored.
		/// </summary>
		private void OnResetSimButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (!GameUtils.IsPaused())
			{
				ResetWindow();
			}
			mNextAction = ScriptErrorWindow.NextAction.kResetSim;
			GameUtils.Unpause();
		}

		private void OnDeleteButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mNextAction = ScriptErrorWindow.NextAction.kDelete;
			GameUtils.Unpause();
		}

		/// <summary>
		/// Only moves the camera and swaps ShadeColor between two values on each click; no action
		/// is set, so the dialog keeps waiting.
		/// </summary>
		private void OnZoomToButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (mScriptError.mGameObject != null)
			{
				Camera.FocusOnGivenPosition(mScriptError.mGameObject.Position, 0.001f);
				if (ShadeColor == new Sims3.SimIFace.Color(4294967295u))
				{
					ShadeColor = new Sims3.SimIFace.Color(1627389951u);
				}
				else
				{
					ShadeColor = new Sims3.SimIFace.Color(4294967295u);
				}
			}
		}

		private void OnResetAllOfTypeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mNextAction = ScriptErrorWindow.NextAction.kResetAllOfType;
			GameUtils.Unpause();
		}

		private void OnDisableScriptClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mNextAction = ScriptErrorWindow.NextAction.kDisableScript;
			GameUtils.Unpause();
		}

		private void OnPrintFullErrorClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mNextAction = ScriptErrorWindow.NextAction.kWriteFullError;
			GameUtils.Unpause();
		}

		/// <summary>
		/// Matching is case-insensitive through ToLower, for example "ResetAll" gives kResetAll;
		/// null or an unknown string falls back to showing the dialog.
		/// </summary>
		public void SetDefaultAction(string arg)
		{
			string action;
			if ((action = (arg == null) ? null : arg.ToLower()) != null)
			{
				if (action == "reset")
				{
					mDefaultBehavior = ScriptErrorWindow.DefaultBehavior.kReset;
					return;
				}
				if (action == "resetall")
				{
					mDefaultBehavior = ScriptErrorWindow.DefaultBehavior.kResetAll;
					return;
				}
				if (action == "delete")
				{
					mDefaultBehavior = ScriptErrorWindow.DefaultBehavior.kDelete;
					return;
				}
				if (action == "disable")
				{
					mDefaultBehavior = ScriptErrorWindow.DefaultBehavior.kDisableScript;
					return;
				}
			}
			mDefaultBehavior = ScriptErrorWindow.DefaultBehavior.kDisplayDialog;
		}

		private void ResetWindow()
		{
			Visible = false;
			mNextAction = ScriptErrorWindow.NextAction.kNone;
			mScriptError = null;
			mHeaderText.Caption = "exception is null";
			mSimText.Caption = "simulating object is null";
			mObjectText.Caption = "unable to obtain an interaction object";
		}

		/// <summary>
		/// Sleeps only where the simulator allows yielding and returns whether it slept, so callers
		/// can give up instead of blocking.
		/// </summary>
		private bool SleepIfSafe(uint tickCount)
		{
			if (Simulator.CheckYieldingContext(false))
			{
				Simulator.Sleep(tickCount);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Waits while another error is still shown, so only one dialog is active at a time; if
		/// yielding becomes impossible during that wait, it logs the error and returns false.
		/// </summary>
		public virtual bool DisplayScriptError(IScriptProxy proxy, Exception e)
		{
			if (!Simulator.CheckYieldingContext(false))
			{
				LogScriptError(proxy, e);
				return false;
			}
			while (Visible)
			{
				if (!SleepIfSafe((uint)1))
				{
					LogScriptError(proxy, e);
					return false;
				}
			}
			try
			{
				try
				{
					GameUtils.Pause();
					ShadeColor = new Sims3.SimIFace.Color(4294967295u);
					Visible = true;
					UIManager.PushModal(this);
					mScriptError = new ScriptError(proxy, e, mRecursionDepth);
					string text = mScriptError.WriteMiniScriptError();
					mHeaderText.Caption = "Script Error! written to:" + Environment.NewLine + text;
					mExceptionText.Caption = mScriptError.GetExceptionText();
					mSimText.Caption = mScriptError.GetSimulatingObjectText();
					mObjectText.Caption = mScriptError.GetInteractionObjectText();
					mNextAction = ScriptErrorWindow.NextAction.kNone;
					// With kDisplayDialog the game stays paused and the loop waits for a click;
					// any other default unpauses and presets the action, so the first pass runs
					// it, for example SetDefaultAction("delete") leads to kDelete.
					if (mDefaultBehavior == ScriptErrorWindow.DefaultBehavior.kDisplayDialog)
					{
						SleepIfSafe((uint)0);
					}
					else
					{
						GameUtils.Unpause();
						switch (mDefaultBehavior)
						{
						case ScriptErrorWindow.DefaultBehavior.kDelete:
							mNextAction = ScriptErrorWindow.NextAction.kDelete;
							break;
						case ScriptErrorWindow.DefaultBehavior.kDisableScript:
							mNextAction = ScriptErrorWindow.NextAction.kDisableScript;
							break;
						case ScriptErrorWindow.DefaultBehavior.kResetAll:
							mNextAction = ScriptErrorWindow.NextAction.kResetAllOfType;
							break;
						case ScriptErrorWindow.DefaultBehavior.kReset:
						default:
							mNextAction = ScriptErrorWindow.NextAction.kResetSim;
							break;
						}
					}
					bool flag;
					// Only kWriteFullError and kNone keep the loop going, so every other action
					// runs once and then leaves.
					do
					{
						flag = false;
						if (mNextAction == ScriptErrorWindow.NextAction.kResetSim)
						{
							if (mScriptError != null && mScriptError.Proxy != null)
							{
								mScriptError.Proxy.OnReset();
								if (mScriptError.mGameObject != null)
								{
									mScriptError.mGameObject.SetObjectToReset();
								}
							}
						}
						else if (mNextAction == ScriptErrorWindow.NextAction.kDelete)
						{
							if (mScriptError.Proxy != null)
							{
								if (mScriptError.mGameObject != null)
								{
									mScriptError.Proxy.OnReset();
									Simulator.DestroyObject(mScriptError.mGameObject.ObjectId);
									SleepIfSafe((uint)0);
								}
								else
								{
									Simulator.DestroyObject(mScriptError.Proxy.ObjectId);
									SleepIfSafe((uint)0);
								}
							}
						}
						else if (mNextAction == ScriptErrorWindow.NextAction.kResetAllOfType)
						{
							if (mScriptError.Proxy != null)
							{
								mScriptError.Proxy.OnReset();
								if (mScriptError.mGameObject != null)
								{
									// Finds every object of the same runtime type and resets each
									// one whose id differs from the proxy's, since the proxy has
									// already had OnReset.
									IGameObject[] array = Queries.GetObjects(mScriptError.mGameObject.GetType()) as IGameObject[];
									if (array != null)
									{
										IGameObject[] array2 = array;
										for (int i = 0; i < array2.Length; i++)
										{
											IGameObject gameObject = array2[i];
											if (gameObject != null && gameObject.ObjectId != mScriptError.Proxy.ObjectId)
											{
												gameObject.SetObjectToReset();
											}
										}
									}
								}
							}
						}
						else if (mNextAction == ScriptErrorWindow.NextAction.kDisableScript)
						{
							if (mScriptError.Proxy != null)
							{
								if (mScriptError.mGameObject != null)
								{
									mScriptError.Proxy.OnReset();
									// Every object of the same type is reset and then has its
									// script disabled, with a yield after each step.
									IGameObject[] array3 = Queries.GetObjects(mScriptError.mGameObject.GetType()) as IGameObject[];
									if (array3 != null)
									{
										IGameObject[] array4 = array3;
										for (int j = 0; j < array4.Length; j++)
										{
											IGameObject gameObject2 = array4[j];
											if (gameObject2 != null)
											{
												gameObject2.SetObjectToReset();
												SleepIfSafe((uint)0);
												Simulator.DisableScript(gameObject2.ObjectId);
												SleepIfSafe((uint)0);
											}
										}
									}
								}
								else
								{
									Simulator.DisableScript(mScriptError.Proxy.ObjectId);
									SleepIfSafe((uint)0);
								}
							}
						}
						else if (mNextAction == ScriptErrorWindow.NextAction.kWriteFullError)
						{
							// Pauses again because the click handler unpaused, writes the full
							// error, shows its location and goes back to kNone to wait for another
							// click.
							GameUtils.Pause();
							string text2 = mScriptError.WriteFullScriptError();
							mHeaderText.Caption = "Script Error! written to:" + Environment.NewLine + text2;
							mNextAction = ScriptErrorWindow.NextAction.kNone;
							flag = true;
							SleepIfSafe((uint)0);
						}
						else if (mNextAction == ScriptErrorWindow.NextAction.kNone)
						{
							flag = true;
							// If the loop can no longer yield, it stops waiting and records a
							// reset, which the next pass of the loop carries out.
							if (!Simulator.CheckYieldingContext(false))
							{
								mNextAction = ScriptErrorWindow.NextAction.kResetSim;
								continue;
							}
							else
							{
								Simulator.Sleep((uint)0);
							}
						}
					}
					while (flag);
				}
				catch (ResetException)
				{
					throw;
				}
				catch (Exception)
				{
					if (proxy != null)
					{
						proxy.OnReset();
					}
					throw;
				}
			}
			finally
			{
				// Runs on every exit, including a throw, so the pause, the modal stack and the
				// captions are always restored.
				GameUtils.Unpause();
				UIManager.PopModal(this);
				ResetWindow();
			}
			// Reached only when the loop finishes normally.
			SleepIfSafe((uint)1);
			return true;
		}

		/// <summary>
		/// Builds the same ScriptError without any UI and discards the results; any exception is
		/// swallowed so this path cannot throw.
		/// </summary>
		private void LogScriptError(IScriptProxy proxy, Exception e)
		{
			try
			{
				ScriptError scriptError = new ScriptError(proxy, e, mRecursionDepth);
				scriptError.WriteMiniScriptError();
				scriptError.GetExceptionText();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Chosen by SetDefaultAction; every value except kDisplayDialog makes DisplayScriptError
		/// act without waiting for a click.
		/// </summary>
		private enum DefaultBehavior
		{
			kDisplayDialog,
			kReset,
			kDelete,
			kDisableScript,
			kResetAll
		}

		/// <summary>
		/// kNone keeps the wait loop running, and each other value maps to one branch of that loop.
		/// </summary>
		private enum NextAction
		{
			kNone,
			kResetSim,
			kDelete,
			kResetAllOfType,
			kDisableScript,
			kWriteFullError
		}
	}
}
