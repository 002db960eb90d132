/*
 * A Book kept for a medical career Sim that records its owner and reloads its content from
 * per-level data. A Sim that stays at the same level gets the edition incremented, and the day
 * flag stops repeated updates.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
    // The journal a medical career sim keeps in inventory: a new edition each day, and the
    // issue for the sim's career level.
    public class MedicalJournal : Book
    {
        public SimDescription mOwner;
        public AlarmHandle mJournalUpdate = AlarmHandle.kInvalidHandle;
        public bool mUpdatedToday;

        /// <summary>
        /// Returns null if the created object is not a MedicalJournal. The book is initialized from
        /// data.Clone() rather than from data itself.
        /// </summary>
        public static MedicalJournal CreateOutOfWorld(MedicalJournalData data, SimDescription owner)
        {
            Simulator.ObjectInitParameters parameters = new Simulator.ObjectInitParameters();
            MedicalJournal journal = GlobalFunctions.CreateObjectOutOfWorld("MedicalJournal", null, parameters) as MedicalJournal;
            if (journal != null)
            {
                journal.mOwner = owner;
                journal.InitBookCommon(data.Clone());
            }
            return journal;
        }

        public void UpdateMedicalJournal(int careerLevel)
        {
            // Once the day's update has run, later calls do nothing while mUpdatedToday stays
            // true.
            if (mUpdatedToday)
            {
                return;
            }
            MedicalJournalData current = Data as MedicalJournalData;
            MedicalJournalData levelData;
            // With no data for the level, the journal is left unchanged and mUpdatedToday stays
            // false, so a later call can still try.
            if (!BookData.MedicalJournalDataList.TryGetValue(careerLevel, out levelData))
            {
                return;
            }
            MedicalJournalData next = levelData.Clone();
            // A Sim staying at the same level advances the edition, for example level 3 at edition
            // 4 becomes edition 5. A different level keeps the edition from that level's data.
            if (current != null && current.CareerLevel == careerLevel)
            {
                next.CurrentEdition = current.CurrentEdition + 1;
            }
            InitBookCommon(next);
            mUpdatedToday = true;
        }
    }
}
