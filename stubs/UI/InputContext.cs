// Stand-in for the engine UI's input channels (keyboard, mouse) that focus and capture belong to.
namespace Sims3.UI
{
    public enum InputContext : uint
    {
        None = 0,
        gDefault = 0,
        Keyboard = 1,
        Mouse = 2,
        kICMouse = 2
    }
}
