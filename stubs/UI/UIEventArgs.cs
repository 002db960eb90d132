// Stand-in for the engine UI's event arguments and the handler delegate its windows raise events with.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public delegate void UIEventHandler<T>(WindowBase sender, T eventArgs) where T : UIEventArgs;

    public class UIEventArgs
    {
        public bool Handled { get; set; }
    }

    // The key codes the engine reports for mouse buttons.
    public enum MouseKeys : uint
    {
        kMouseNone = 0,
        kMouseLeft = 1002,
        kMouseRight = 1004,
        kMouseMiddle = 1008
    }

    // The input key names some callers use for the same mouse key codes and modifiers.
    public static class InputKey
    {
        public const MouseKeys None = MouseKeys.kMouseNone;
        public const MouseKeys LeftButton = MouseKeys.kMouseLeft;
        public const MouseKeys RightButton = MouseKeys.kMouseRight;
        public const MouseKeys MiddleButton = MouseKeys.kMouseMiddle;
    }

    public static class ModifierKeys
    {
        public const Modifiers None = Modifiers.kModifierMaskNone;
        public const Modifiers Shift = Modifiers.kModifierShift;
        public const Modifiers Control = Modifiers.kModifierControl;
        public const Modifiers Alt = Modifiers.kModifierAlt;
    }

    [System.Flags]
    public enum Modifiers : uint
    {
        kModifierMaskNone = 0x0,
        kModifierShift = 0x1,
        kModifierMaskShift = 0x1,
        kModifierControl = 0x2,
        kModifierAlt = 0x4
    }

    public class UIMouseEventArgs : UIEventArgs
    {
        public MouseKeys MouseKey { get; set; }
        public Vector2 MousePosition { get; set; }
        public Modifiers Modifiers { get; set; }
        public WindowBase SourceWindow { get; set; }
        public WindowBase DestinationWindow { get; set; }
    }

    public class UIButtonClickEventArgs : UIEventArgs
    {
        public uint ButtonID { get; set; }
    }

    public class UITriggerEventArgs : UIEventArgs
    {
        public uint TriggerCode { get; set; }
        public InputContext Context { get; set; }
    }

    public class UIFocusChangeEventArgs : UIEventArgs
    {
        public bool InFocus { get; set; }
        public InputContext InputContext { get; set; }
    }

    public enum WindowsInput
    {
        None,
        LButton,
        RButton,
        LDoubleClick,
        RDoubleClick
    }

    public class UIHandledEventArgs : UIEventArgs
    {
    }

    public class UIGridMouseEventArgs : UIMouseEventArgs
    {
        public WindowsInput Button { get; set; }
        public Grid.CursorHitTestResult CursorHitTestResult { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
    }

    public class UIValueChangedEventArgs : UIEventArgs
    {
    }

    public class UITextChangeEventArgs : UIEventArgs
    {
        public string NewText { get; set; }
    }

    public class UIDialogFinishedEventArgs : UIEventArgs
    {
        public uint ResultID { get; set; }
    }

    public class UISelectionChangeEventArgs : UIEventArgs
    {
        public int NewIndex { get; set; }
    }
}
