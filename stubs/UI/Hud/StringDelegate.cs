// Stand-in for the engine UI's text callback: makes a line of text (a reason, a tooltip) for an interaction.
namespace Sims3.UI.Hud
{
    public delegate string StringDelegate(IInteractionInstance interaction);
}
