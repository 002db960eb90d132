// Stand-in for the engine UI's kinds of notice shown on the sim skewer (the household portraits).
namespace Sims3.UI.Hud
{
    public enum SkewerNotificationType
    {
        Group,
        Date
    }
}
