// Stand-in for the engine UI's options model: saving and the player's option settings.
namespace Sims3.UI
{
    public delegate void OptionsChangedHandler();

    public interface IOptionsModel
    {
        string SaveName { get; set; }
        bool SaveGameInProgress { get; }
        bool IsCelcius { get; set; }
        void SaveGame();
        bool SaveGame(bool synchronous);
        bool CanShowConnectedTNS();

        event OptionsChangedHandler OptionsChanged;
    }
}
