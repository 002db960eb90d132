/*
 * Drives a debug text panel that reports unusual game states: pause, slow motion, non-default
 * autonomy restrictions and the always-allow-move lot flag, plus the NPC driver count. Init looks
 * up the text control, hides it, subscribes UpdateDisplayPanelText to the InWorldState event and
 * runs it once to set the first state. Dispose removes that subscription before the base cleanup
 * runs.
 */
namespace Sims3.Gameplay.UI
{
	using Sims3.Gameplay.ActorSystems;
  using Sims3.Gameplay.Actors;
  using Sims3.Gameplay.Autonomy;
  using Sims3.Gameplay.Core;
  using Sims3.Gameplay.CAS;
  using Sims3.Gameplay.Interfaces;
	using Sims3.Gameplay.Objects;
  using Sims3.Gameplay.Objects.Vehicles;
  using Sims3.Gameplay.Utilities;
  using Sims3.Gameplay.Visa;
  using Sims3.SimIFace;
  using Sims3.SimIFace.BuildBuy;
  using Sims3.SimIFace.CAS;
  using Sims3.SimIFace.CustomContent;
  using Sims3.SimIFace.Enums;
  using Sims3.UI;
  using Sims3.UI.CAS;
  using Sims3.UI.Controller;
  using Sims3.UI.GameEntry;
  using Sims3.UI.Hud;

	public class DebugDisplayPanel : Dialog
	{
    /// <summary>
    /// Hides the base Dialog's ControlIDs so that GetChildByID can be given this panel's own text
    /// control ID.
    /// </summary>
    new enum ControlIDs
    {
      DisplayPanelText = 0x4912849
    }

		private Text mDisplayPanelText;

		public DebugDisplayPanel(uint winHandle) : base(winHandle)
		{
		}

		public override void Init()
		{
			mDisplayPanelText = GetChildByID((uint)ControlIDs.DisplayPanelText, true) as Text;
			// Starts hidden; the update call below then decides whether the panel shows.
			mDisplayPanelText.Visible = false;

			InWorldState.UpdateDebugDisplayPanelText += UpdateDisplayPanelText;

			UpdateDisplayPanelText();
		}

		/*
		 * UpdateDisplayPanelText
		 * 
		 * Is called every time anything is updated on the display, like the pause mode.
		 * 
		 * */
		public void UpdateDisplayPanelText()
		{
			bool doDisplay = false;

			// Each active state turns on its own channels at 255, so states that are on together
			// mix: paused plus slow motion gives red 255, green 255, blue 0 (yellow).
			Color sDisplayColor = new Color();
			sDisplayColor.Alpha = 255;

			#region Update Diplay Text
			string text = "";

			if (GameUtils.IsPaused())
			{
				text += "Paused\n";
				sDisplayColor.Red = 255;
				doDisplay = true;
			}

			if (Sims3.Gameplay.Gameflow.SlowMotion)
			{
				text += "Slow Motion\n";
				sDisplayColor.Green = 255;
				doDisplay = true;
			}

			if (!AutonomyRestrictions.IsDefault())
			{
        text += AutonomyRestrictions.GetLevelString() + "\n";
				sDisplayColor.Blue = 255;
				doDisplay = true;
			}

			if (LotManager.sAlwaysAllowUserToMoveObjects == true)
			{
				text += "Always Allow User To Move Objects\n";
				sDisplayColor.Green = 255;
				sDisplayColor.Blue = 255;
				doDisplay = true;
			}

      // Appended every time but without setting doDisplay, so the driver count alone never makes
      // the panel visible.
      text += "Num NPC Drivers: " + CarNpcManager.Singleton.NpcDriversManager.NumDrivers() + " \n";

			mDisplayPanelText.Caption = text;

			#endregion
			#region Update Display Settings
			mDisplayPanelText.TextColor = sDisplayColor;
			mDisplayPanelText.Visible = doDisplay;

			#endregion
		}

		public override void Dispose()
		{
			// Unsubscribes so the static event stops calling into this disposed panel.
			InWorldState.UpdateDebugDisplayPanelText -= UpdateDisplayPanelText;
			base.Dispose();
		}
	}
}
