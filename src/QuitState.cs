/*
 * Runs the final quit step: blacks out the main window if one exists, logs out any signed-in
 * account, shows the busy cursor, shuts down the gameplay initializers, then starts the quit
 * transition.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.UI;
using Sims3.UI.CAS;
using static Sims3.SimIFace.SocialFeatures;

namespace Sims3.Gameplay
{
	public class QuitState : StateMachineState
	{
		public QuitState()
			: base((int)GameState.Quit, (int)GameState.Quit, "Quit")
		{
		}
		public override void Startup()
		{
			base.Startup();
			WindowBase main = UIManager.GetMainWindow();
			if (null != main)
				main.FillColor = 0xFF000000;
			if (Accounts.IsLoggedIn())
				Accounts.Logout(false);
			UIManager.SetOverrideCursor(4099u);
			Utilities.Initializers initializers = new Utilities.Initializers("GameplayInitializers", this);
			initializers.Shutdown();
			// Comes last, so that logout and initializer shutdown have already run when the quit
			// transition begins.
			GameUtils.TransitionToQuit();
		}
	}
}
