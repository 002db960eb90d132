// Stand-in for the engine UI's life event box: shows one memory of a sim; unanswered, it is not confirmed.
namespace Sims3.UI.CAS
{
    public class LifeEventDialog : ModalDialog
    {
        public readonly ILifeEvent LifeEvent;
        public readonly bool IsCustom;

        public LifeEventDialog(ILifeEvent lifeEvent, bool isCustom) : base("LifeEvent", 1, true, PauseMode.PauseSimulator, null)
        {
            LifeEvent = lifeEvent;
            IsCustom = isCustom;
            OkayID = 1;
            CancelID = 2;
        }

        public bool Confirmed { get; private set; }

        protected override bool OnEnd(uint endID)
        {
            Confirmed = endID == OkayID;
            return true;
        }

        public static bool Show(ILifeEvent lifeEvent, bool isCustom)
        {
            if (!EnableModalDialogs)
            {
                return false;
            }
            LifeEventDialog dialog = new LifeEventDialog(lifeEvent, isCustom);
            dialog.StartModal();
            return dialog.Confirmed;
        }
    }
}
