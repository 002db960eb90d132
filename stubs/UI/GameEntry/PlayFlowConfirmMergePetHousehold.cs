// Stand-in for the engine UI's question before an incoming household merges into one in the world: a yes/no dialog that
// takes the player's answer as the other dialogs do (ModalDialog); unanswered, no.
namespace Sims3.UI.GameEntry
{
    public class PlayFlowConfirmMergePetHousehold : ModalDialog
    {
        public const string kLayoutName = "PlayFlowConfirmMergePetHousehold";
        public const uint kYesButton = 1;
        public const uint kNoButton = 2;

        public readonly UIBinInfo InWorldHousehold;
        public readonly UIBinInfo IncomingHousehold;

        private PlayFlowConfirmMergePetHousehold(UIBinInfo inWorldHousehold, UIBinInfo incomingHousehold)
            : base(kLayoutName, 1, true, PauseMode.PauseSimulator, null)
        {
            InWorldHousehold = inWorldHousehold;
            IncomingHousehold = incomingHousehold;
            OkayID = kYesButton;
            CancelID = kNoButton;
        }

        public static bool Show(UIBinInfo inWorldHousehold, UIBinInfo incomingHousehold)
        {
            if (!EnableModalDialogs)
            {
                return false;
            }
            PlayFlowConfirmMergePetHousehold dialog = new PlayFlowConfirmMergePetHousehold(inWorldHousehold, incomingHousehold);
            dialog.StartModal();
            return dialog.EndID == kYesButton;
        }
    }
}
