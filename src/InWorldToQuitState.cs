using System;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay
{
	/// <summary>
	/// Step of the quit sequence that leaves the loaded world; it only hands off to Quit once the
	/// world reports it is gone.
	/// </summary>
	public class InWorldToQuitState : StateMachineState
	{
		public InWorldToQuitState()
			: base((int)GameState.InWorldToQuit, (int)GameState.InWorldToQuit, "InWorldToQuit")
		{
		}
		public override void Startup()
		{
			base.Startup();
			// Set the cursor to "busy" and make it do something so that
			// the user knows something is happening.
			UIManager.SetOverrideCursor(4099u);
			// Register for callbacks
			World.OnEnterNotInWorldEventHandler += new EventHandler(OnEnterNotInWorld);
			// Initiate the transition and return
			GameUtils.TransitionToNotInWorld();
		}

		public override void Shutdown()
		{
			base.Shutdown();
			// Set the cursor back to default
			UIManager.SetOverrideCursor(0u);
			// Unregister for callbacks
			World.OnEnterNotInWorldEventHandler -= new EventHandler(OnEnterNotInWorld);
			// Pre-world initializers are shut down here, after the world has been left.
			Utilities.Initializers initerializers = new Utilities.Initializers("PreWorldInitializers", this);
			initerializers.Shutdown();
		}

		private static void OnEnterNotInWorld(object sender, EventArgs args)
		{
			// Stop scene drawing and black the main window so nothing stale shows while quitting.
			GameUtils.EnableSceneDraw(false);
			WindowBase main = UIManager.GetMainWindow();
			if (null != main)
				main.FillColor = 0xFF000000;
			// Only go to Quit if nothing else is queued, so a state already requested is not
			// overridden.
			if (!GameStates.HasPendingState())
				GameStates.GotoState(GameState.Quit);
		}
	}
}
