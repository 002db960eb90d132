// Stand-in for the engine UI's responder interface: the models and states the gameplay hands to the UI.
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    public interface IResponder
    {
        ICASModel CASModel { get; }
        IHudModel HudModel { get; }
        ILocalizationModel LocalizationModel { get; }
        ISimClockSpeedModel ClockSpeedModel { get; }
        ITutorialModel TutorialModel { get; }
        IOptionsModel OptionsModel { get; }
        ICameraModel CameraModel { get; }
        IEditTownModel EditTownModel { get; }
        ICareerSelectionModel CareerSelectionModel { get; }
        IBinModel BinModel { get; }
        IBuyModel BuyModel { get; }
        IBuildModel BuildModel { get; }
        IMainMenuModel MainMenuModel { get; }
        IPlayFlowModel PlayFlowModel { get; }
        IPassportModel PassportModel { get; }
        IOnlineGiftingWizardModel OnlineGiftingWizardModel { get; }
        IConnectedDialogModel ConnectedDialogModel { get; }
        IServicesModel ServicesModel { get; }
        bool InLiveMode { get; }
        IMapTagsModel CreateMapTagsModel();
        IDreamsAndPromisesModel CreateDreamsAndPromisesModel();

        event GameStateChangingDelegate GameStateChanging;
    }
}
