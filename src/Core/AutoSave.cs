/*
 * Runs a background simulator task that saves the game over and over, and is registered only when
 * the soaknsave switch is on the command line. Simulate waits out the interval on a millisecond
 * stopwatch. It then polls until saving is enabled and the game is in live mode, saves, and
 * restarts the stopwatch. A shared exit flag, set by Stop or by the world-quit handler, ends the
 * loop at any of its checks.
 */
using System;
using Sims3.SimIFace;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.Core
{
    internal class AutoSave : ITask, IDisposable
    {
        StopWatch mTimer = null;
        ObjectGuid mObjectId;
        bool mExit = false;
		readonly uint mSaveInterval;

		public static void OnPostWorldInit()
		{
			string arg = CommandLine.FindSwitch("soaknsave");
			if (arg != null)
			{
				uint interval;
				// An empty or non-numeric switch value falls back to 3600, which the loop compares
				// against elapsed stopwatch time.
				if ((arg.Length == 0) || !uint.TryParse(arg, out interval))
					interval = 3600u;

				Simulator.AddObject(new AutoSave(interval));
			}
		}

		public AutoSave(uint interval)
		{
			mSaveInterval = interval;
		}

		#region ITask Members

		public ObjectGuid ObjectId
		{
			get
			{
				return mObjectId;
			}
			set
			{
				mObjectId = value;
			}
		}

		public string ClassName
		{
			get
			{
				return GetType().Name;
			}
		}

		public void Simulate()
		{
			try
			{
                World.OnWorldQuitEventHandler += new EventHandler(World_OnWorldQuitEventHandler);

				mTimer = StopWatch.Create(StopWatch.TickStyles.Milliseconds);
				mTimer.Start();

				int suffix = 0;

				while (!mExit)
				{
					while (mTimer.GetElapsedTime() < mSaveInterval)
					{
						if (mExit)
							break;

						Simulator.Sleep(50);
					}

					// Sleeps at least once even when saving is already allowed, then keeps polling
					// while saves are disabled or the in-world sub-state is not live mode.
					do
					{
						if (mExit)
							break;

						Simulator.Sleep(50);
					}
					while (Gameflow.SaveIsDisabled || !(GameStates.GetInWorldSubState() is LiveModeState));

					if (mExit)
						break;

					OptionsModel modelBase = (OptionsModel)Sims3.Gameplay.UI.Responder.Instance.OptionsModel;

					// Names run from soaktest0.sims3 to soaktest9.sims3, so at most ten save names
					// exist and each is overwritten in turn.
					string newName = string.Format("soaktest{0}.sims3", suffix);
					modelBase.SaveName = newName;
					modelBase.SaveGame(true, true);

					// Increment the file suffix number, resetting to 0 if we've done 10
					if (++suffix >= 10)
						suffix = 0;

					mTimer.Restart();
				}

				Destroy();
			}
			catch (ResetException)
			{
			}
			finally
			{
				// Runs in finally, so the handler is removed whether the loop ends normally or
				// through ResetException.
				World.OnWorldQuitEventHandler -= new EventHandler(World_OnWorldQuitEventHandler);
			}
		}

		void World_OnWorldQuitEventHandler(object sender, EventArgs e)
		{
			mExit = true;
		}

		public ScriptExecuteType ExecuteType
		{
			get
			{
				return ScriptExecuteType.Background;
			}
		}

		public void Stop()
		{
			mExit = true;
		}

		public void Destroy()
		{
			// Clearing the id afterwards makes a second call do nothing.
			if (mObjectId != ObjectGuid.InvalidObjectGuid)
			{
				Simulator.DestroyObject(ObjectId);
				mObjectId = ObjectGuid.InvalidObjectGuid;
			}
		}

		public void Dispose()
		{
			if (mTimer != null)
			{
				mTimer.Dispose();
				mTimer = null;
			}
		}
		#endregion
	}
}
