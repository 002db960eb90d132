// Stand-in for the engine UI's window layers that a layout can be added to.
namespace Sims3.UI
{
    [System.Flags]
    public enum UICategory : uint
    {
        None = 0x0,
        Basic = 0x1,
        Hud = 0x2,
        Dialog = 0x4,
        MainMenu = 0x8,
        GameStates = 0x10,
        NonGame = 0x20
    }
}
