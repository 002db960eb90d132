// Stand-in for the engine UI's resort room kinds, numbered as the lot's room ids (the lobby is the lot's public room 0).
namespace Sims3.UI.Resort
{
    public enum ResortRooms
    {
        kLobby = 0
    }
}
