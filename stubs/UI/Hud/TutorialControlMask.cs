// Stand-in for the engine UI's tutorial mask: which HUD controls the tutorial hides.
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    public static class TutorialControlMask
    {
        public enum Groups
        {
            None,
            TutorialBubble,
            All
        }

        public enum ControlIds
        {
            BtnWallMode,
            GameSpeedPause,
            HUDInventory
        }

        private static readonly HashSet<Groups> sHiddenGroups = new HashSet<Groups>();
        private static readonly HashSet<ControlIds> sHiddenControls = new HashSet<ControlIds>();

        public static void Show()
        {
            sHiddenGroups.Clear();
            sHiddenControls.Clear();
        }

        public static void Hide(Groups group)
        {
            sHiddenGroups.Add(group);
        }

        public static void ShowControl(ControlIds control, bool highlight)
        {
            sHiddenControls.Remove(control);
        }

        public static void HideControl(ControlIds control)
        {
            sHiddenControls.Add(control);
        }

        public static bool IsVisible(ControlIds control)
        {
            return !sHiddenGroups.Contains(Groups.All) && !sHiddenControls.Contains(control);
        }
    }
}
