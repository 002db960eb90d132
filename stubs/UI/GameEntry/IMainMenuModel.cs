// Stand-in for the engine UI's main menu model: world and save file details, and loading a save.
namespace Sims3.UI.GameEntry
{
    public interface IMainMenuModel
    {
        bool GetWorldFileDetails(ref WorldFileMetadata info);
        bool GetSaveFileDetails(ref SaveGameMetadata metadata);
        bool LoadAndTransitionToSaveGame(string saveFile, SaveGameMetadata metadata);
        void SetFeaturedWorldTelemetryData(FeaturedWorldTelemetryStates state, string worldName);
        void RequestUpdateSimPoints();
    }
}
