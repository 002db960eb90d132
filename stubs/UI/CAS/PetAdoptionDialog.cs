// Stand-in for the engine UI's pet adoption and horse purchase pickers; unanswered, no animal is picked (null).
using System.Collections.Generic;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    public class PetAdoptionDialog : ModalDialog
    {
        public readonly Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> Pets;
        public IMiniSimDescription Selection { get; set; }
        protected IMiniSimDescription mResult;

        public PetAdoptionDialog(string layoutName, Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> pets)
            : base(layoutName, 1, true, PauseMode.PauseSimulator, null)
        {
            Pets = pets;
            OkayID = 1;
            CancelID = 2;
        }

        // The player's answer picks a pet by its row number or first name, over the species in order.
        protected override uint Answer(string answer)
        {
            List<IMiniSimDescription> rows = new List<IMiniSimDescription>();
            foreach (List<IMiniSimDescription> pets in Pets.Values)
            {
                rows.AddRange(pets);
            }
            int row = Row(answer, rows.Count, delegate(int i) { return rows[i].FirstName; });
            if (row < 0)
            {
                return base.Answer(answer);
            }
            Selection = rows[row];
            return OkayID;
        }

        protected override bool OnEnd(uint endID)
        {
            mResult = endID == OkayID ? Selection : null;
            return true;
        }

        /// <summary>
        /// This stub ignores showCancel, while the game's adoption picker uses it to decide whether
        /// a cancel button is offered.
        /// </summary>
        public static object Show(Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> pets, bool showCancel)
        {
            if (!EnableModalDialogs)
            {
                return null;
            }
            PetAdoptionDialog dialog = new PetAdoptionDialog("PetAdoption", pets);
            dialog.StartModal();
            return dialog.mResult;
        }
    }

    public class BuyHorseDialog : PetAdoptionDialog
    {
        public readonly bool IsBreeding;
        public readonly string HorseName;
        public int Cost { get; set; }

        public BuyHorseDialog(Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> horses, bool isBreeding, string horseName)
            : base("BuyHorse", horses)
        {
            IsBreeding = isBreeding;
            HorseName = horseName;
        }

        public static object Show(Dictionary<CASAgeGenderFlags, List<IMiniSimDescription>> horses, bool isBreeding, string horseName, out int cost)
        {
            cost = 0;
            if (!EnableModalDialogs)
            {
                return null;
            }
            BuyHorseDialog dialog = new BuyHorseDialog(horses, isBreeding, horseName);
            dialog.StartModal();
            if (dialog.mResult != null)
            {
                cost = dialog.Cost;
            }
            return dialog.mResult;
        }
    }
}
