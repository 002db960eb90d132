// Stand-in for the engine UI's genie wish picker and the wish view it lists; unanswered, no wish is picked (null).
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    /// <summary>
    /// Lists wishes; an answer naming a row picks it, and only an enabled pick confirmed with OK is
    /// returned, otherwise null.
    /// </summary>
    public interface IGenieWish
    {
        string GetWishName();
        string GetWishDescription();
        bool IsDisabled();
        ResourceKey PrimaryIconKey { get; }
    }

    public class GenieWishSelectionDialog : ModalDialog
    {
        public readonly List<IGenieWish> Wishes;
        public IGenieWish Selection { get; set; }
        private IGenieWish mResult;

        public GenieWishSelectionDialog(List<IGenieWish> wishes)
            : base("GenieWishSelection", 1, true, PauseMode.PauseSimulator, null)
        {
            Wishes = wishes;
            OkayID = 1;
            CancelID = 2;
        }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID && Selection != null && !Selection.IsDisabled() ? Selection : null;
            return true;
        }

        protected override uint Answer(string answer)
        {
            int row = Row(answer, Wishes.Count, delegate(int i) { return Wishes[i].GetWishName(); });
            if (row < 0)
            {
                return base.Answer(answer);
            }
            Selection = Wishes[row];
            return OkayID;
        }

        public static IGenieWish Show(List<IGenieWish> wishes)
        {
            if (!EnableModalDialogs)
            {
                return null;
            }
            GenieWishSelectionDialog dialog = new GenieWishSelectionDialog(wishes);
            dialog.StartModal();
            return dialog.mResult;
        }
    }
}
