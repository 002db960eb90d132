using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;


namespace Sims3.Gameplay
{
	// CASFullModeState
	public class CASFullModeState : CASModeState
	{
		public CASFullModeState()
			: base(InWorldState.SubState.CASFullMode, "CAS Full Mode")
		{}	

		/// <summary>
		/// Full create-a-sim, reached from live mode or from world-builder edit-in-game.
		/// </summary>
		public override void Startup()
		{
			if (World.IsEditInGameFromWBMode() == false)
			{
				// Playtesting!  We're going into CAS full mode from live mode
				// (a sim was fired, or a new sim was created) but we're not
				// coming from If We Were Gods Mode. Run at normal speed,
				// unless the game was paused.
				Gameflow.GameSpeed oldGameSpeed = Gameflow.CurrentGameSpeed;
				// Forcing Normal and then restoring only a Pause means any fast speed drops to
				// Normal, while a paused game stays paused.
				Gameflow.SetGameSpeed(Gameflow.GameSpeed.Normal, Gameflow.SetGameSpeedContext.GameStates);
				if (oldGameSpeed == Gameflow.GameSpeed.Pause)
					Gameflow.SetGameSpeed(oldGameSpeed, Gameflow.SetGameSpeedContext.GameStates);
			}

			// The game speed is adjusted before the base startup runs.
			base.Startup();

			CASLogic casLogic = CASLogic.GetSingleton();

			// First We need to tell the CAS Logic the CASMode!
			casLogic.CASMode = CASMode.FullMode;

			// UIMANAGER : Show Loading Screen
			LoadScreen.Show();

			// Start up CAS...
			casLogic.Activate();
		}

		/// <summary>
		/// Only this full mode creates the CAS logic at UI load; the other variants create it
		/// through GetSingleton in Startup.
		/// </summary>
		public override void LoadUI()
		{
			// Instantiate the CAS Logic
			CASLogic.GetSingleton();
		}

		public override void UnloadUI()
		{
			CASController.Singleton.Shutdown();
		}

	}

	// CASDresserModeState
	public class CASDresserModeState : CASModeState
	{
		public CASDresserModeState()
			: base(InWorldState.SubState.CASDresserMode, "CAS Dresser Mode")
		{}

		public override void Startup()
		{
			base.Startup();

			CASLogic casLogic = CASLogic.GetSingleton();
			
			// First We need to tell the CAS Logic that it's not in full mode!
			casLogic.CASMode = CASMode.DresserMode;
			
			// UIMANAGER : Show Loading Screen
			LoadScreen.Show();

			// Do some CAS Temp Sim stuff
			casLogic.UseTempSimDesc = true;

			// Start up CAS...
			casLogic.Activate();
		}				

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
			CASController.Singleton.Shutdown();
		}
	}

	// CASMirrorModeState
	public class CASMirrorModeState : CASModeState
	{
		public CASMirrorModeState()
			: base(InWorldState.SubState.CASMirrorMode, "CAS Mirror Mode")
		{}

		public override void Startup()
		{
			base.Startup();

			CASLogic casLogic = CASLogic.GetSingleton();

			// First We need to tell the CAS Logic that it's not in full mode!
			casLogic.CASMode = CASMode.MirrorMode;

			// UIMANAGER : Show Loading Screen
			LoadScreen.Show();

			// Do some CAS Temp Sim stuff
			casLogic.UseTempSimDesc = true;
			
			// Start up CAS...
			casLogic.Activate();
		}		

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
			CASController.Singleton.Shutdown();
		}
	}

	// CASTattooModeState
	public class CASTattooModeState : CASModeState
	{
		public CASTattooModeState()
			: base(InWorldState.SubState.CASTattooMode, "CAS Tattoo Mode")
		{}

		public override void Startup()
		{
			base.Startup();

			CASLogic casLogic = CASLogic.GetSingleton();

			// First We need to tell the CAS Logic that it's not in full mode!
			casLogic.CASMode = CASMode.TattooMode;

			// UIMANAGER : Show Loading Screen
			LoadScreen.Show();

			// Do some CAS Temp Sim stuff
			casLogic.UseTempSimDesc = true;
			
			// Start up CAS...
			casLogic.Activate();
		}		

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
			CASController.Singleton.Shutdown();
		}
	}

	// CASStylistModeState
	public class CASStylistModeState : CASModeState
	{
		/// <summary>
		/// Registers under the same display name as mirror mode, with its own sub-state id.
		/// </summary>
		public CASStylistModeState()
			: base(InWorldState.SubState.CASStylistMode, "CAS Mirror Mode")
		{}

		public override void Startup()
		{
			base.Startup();

			CASLogic casLogic = CASLogic.GetSingleton();

			// First We need to tell the CAS Logic that it's not in full mode!
			casLogic.CASMode = CASMode.StylistMode;

			// UIMANAGER : Show Loading Screen
			LoadScreen.Show();

			// Do some CAS Temp Sim stuff
			casLogic.UseTempSimDesc = true;
			
			// Start up CAS...
			casLogic.Activate();
		}		

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
			CASController.Singleton.Shutdown();

			// Stylist, surgery and CABot modes also shut down the CAS logic instance when it
			// exists, and the others only shut down the controller.
			if (CASLogic.Instance != null)
			{
				CASLogic.Shutdown();
			}
		}
	}

	// CASTackModeState
	public class CASTackModeState : CASModeState
	{
		public CASTackModeState()
			: base(InWorldState.SubState.CASTackMode, "CAS Tack Mode")
		{}
			
		public override void Startup()
		{
			base.Startup();

			CASLogic casLogic = CASLogic.GetSingleton();

			// First We need to tell the CAS Logic that it's not in full mode!
			casLogic.CASMode = CASMode.TackMode;

			// UIMANAGER : Show Loading Screen
			LoadScreen.Show();

			// Do some CAS Temp Sim stuff
			casLogic.UseTempSimDesc = true;
			
			// Start up CAS...
			casLogic.Activate();
		}		

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
			CASController.Singleton.Shutdown();
		}
	}

	// CASCollarModeState
	public class CASCollarModeState : CASModeState
	{
		public CASCollarModeState()
			: base(InWorldState.SubState.CASCollarMode, "CAS Collar Mode")
		{}
	
		public override void Startup()
		{
			base.Startup();

			CASLogic casLogic = CASLogic.GetSingleton();

			// First We need to tell the CAS Logic that it's not in full mode!
			casLogic.CASMode = CASMode.CollarMode;

			// UIMANAGER : Show Loading Screen
			LoadScreen.Show();

			// Do some CAS Temp Sim stuff
			casLogic.UseTempSimDesc = true;
			
			// Start up CAS...
			casLogic.Activate();
		}

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
			CASController.Singleton.Shutdown();
		}
	}

	// CASSurgeryFaceModeState
	public class CASSurgeryFaceModeState : CASModeState
	{
		public CASSurgeryFaceModeState()
			: base(InWorldState.SubState.CASSurgeryFaceMode, "CAS Surgery Face Mode")
		{}

		public override void Startup()
		{
			base.Startup();

			CASLogic casLogic = CASLogic.GetSingleton();

			// First We need to tell the CAS Logic that it's not in full mode!
			casLogic.CASMode = CASMode.SurgeryFaceMode;

			// UIMANAGER : Show Loading Screen
			LoadScreen.Show();

			// Do some CAS Temp Sim stuff
			casLogic.UseTempSimDesc = true;
			
			// Start up CAS...
			casLogic.Activate();
		}		

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
			CASController.Singleton.Shutdown();

			if (CASLogic.Instance != null)
			{
				CASLogic.Shutdown();
			}
		}
	}

	// CASSurgeryBodyModeState
	public class CASSurgeryBodyModeState : CASModeState
	{
		public CASSurgeryBodyModeState()
			: base(InWorldState.SubState.CASSurgeryBodyMode, "CAS Surgery Body Mode")
		{}

		public override void Startup()
		{
			base.Startup();

			CASLogic casLogic = CASLogic.GetSingleton();

			// First We need to tell the CAS Logic that it's not in full mode!
			casLogic.CASMode = CASMode.SurgeryBodyMode;

			// UIMANAGER : Show Loading Screen
			LoadScreen.Show();

			// Do some CAS Temp Sim stuff
			casLogic.UseTempSimDesc = true;
			
			// Start up CAS...
			casLogic.Activate();
		}		

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
			CASController.Singleton.Shutdown();

			if (CASLogic.Instance != null)
			{
				CASLogic.Shutdown();
			}
		}
	}

	// CASMermaidModeState
	public class CASMermaidModeState : CASModeState
	{
		public CASMermaidModeState()
			: base(InWorldState.SubState.CASMermaidMode, "CAS Mermaid Mode")
		{}

		public override void Startup()
		{
			base.Startup();

			CASLogic casLogic = CASLogic.GetSingleton();

			// First We need to tell the CAS Logic that it's not in full mode!
			casLogic.CASMode = CASMode.MermaidMode;

			// UIMANAGER : Show Loading Screen
			LoadScreen.Show();

			// Do some CAS Temp Sim stuff
			casLogic.UseTempSimDesc = true;
			
			// Start up CAS...
			casLogic.Activate();
		}

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
			CASController.Singleton.Shutdown();
		}
	}

	// CABModeState
	public class CABModeState : CASModeState
	{
		/// <summary>
		/// CABot create and edit modes share the display name and differ only in sub-state id and
		/// CAS mode.
		/// </summary>
		public CABModeState()
			: base(InWorldState.SubState.CABotMode, "CABot Mode")
		{}

		public override void Startup()
		{
			base.Startup();

			CASLogic casLogic = CASLogic.GetSingleton();

			// First We need to tell the CAS Logic that it's not in full mode!
			casLogic.CASMode = CASMode.CABotCreateMode;

			// UIMANAGER : Show Loading Screen
			LoadScreen.Show();

			// Do some CAS Temp Sim stuff
			casLogic.UseTempSimDesc = true;
			
			// Start up CAS...
			casLogic.Activate();
		}

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
			CASController.Singleton.Shutdown();

			if (CASLogic.Instance != null)
			{
				CASLogic.Shutdown();
			}
		}
	}

	// CABModeEditState
	public class CABModeEditState : CASModeState
	{
		public CABModeEditState()
			: base(InWorldState.SubState.CABEditMode, "CABot Mode")
		{}

		public override void Startup()
		{
			base.Startup();

			CASLogic casLogic = CASLogic.GetSingleton();

			// First We need to tell the CAS Logic that it's not in full mode!
			casLogic.CASMode = CASMode.CABotEditMode;

			// UIMANAGER : Show Loading Screen
			LoadScreen.Show();

			// Do some CAS Temp Sim stuff
			casLogic.UseTempSimDesc = true;
			
			// Start up CAS...
			casLogic.Activate();
		}

		public override void LoadUI()
		{
		}

		public override void UnloadUI()
		{
			CASController.Singleton.Shutdown();

			if (CASLogic.Instance != null)
			{
				CASLogic.Shutdown();
			}
		}
	}
}
