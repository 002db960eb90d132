// Stand-in for the engine UI's life event box: shows one memory of a sim.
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
        }

        public static void Show(ILifeEvent lifeEvent, bool isCustom)
        {
            if (EnableModalDialogs)
            {
                new LifeEventDialog(lifeEvent, isCustom).StartModal();
            }
        }
    }
}
