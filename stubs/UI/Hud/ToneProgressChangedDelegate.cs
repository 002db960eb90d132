// Stand-in for the engine UI's tone progress callback: the progress of an interaction tone changed.
namespace Sims3.UI.Hud
{
    public delegate void ToneProgressChangedDelegate(ITone tone);
}
