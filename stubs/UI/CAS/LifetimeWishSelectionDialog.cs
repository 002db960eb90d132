// Stand-in for the engine UI's lifetime wish picker; unanswered, it picks no wish (0).
using System.Collections.Generic;
using Sims3.UI.Hud;

namespace Sims3.UI.CAS
{
    public class LifetimeWishSelectionDialog : ModalDialog
    {
        public readonly IMiniSimDescription Sim;
        public readonly string Caption;
        public readonly List<IInitialMajorWish> TopWishes;
        public readonly List<IInitialMajorWish> AllWishes;
        public uint Selection { get; set; }
        private uint mResult;

        public LifetimeWishSelectionDialog(IMiniSimDescription sim, string caption, List<IInitialMajorWish> topWishes, List<IInitialMajorWish> allWishes)
            : base("LifetimeWishSelection", 1, true, PauseMode.PauseSimulator, null)
        {
            Sim = sim;
            Caption = caption;
            TopWishes = topWishes;
            AllWishes = allWishes;
            OkayID = 1;
            CancelID = 2;
        }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID ? Selection : 0u;
            return true;
        }

        /// <summary>
        /// This stub ignores showCancel, while the game's picker uses it to decide whether a cancel
        /// button is offered.
        /// </summary>
        public static uint Show(IMiniSimDescription sim, string caption, List<IInitialMajorWish> topWishes, List<IInitialMajorWish> allWishes, bool showCancel)
        {
            if (!EnableModalDialogs)
            {
                return 0u;
            }
            LifetimeWishSelectionDialog dialog = new LifetimeWishSelectionDialog(sim, caption, topWishes, allWishes);
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
