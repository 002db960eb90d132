/*
 * Carries a sim's move from one occupation to another as a kCareerTransferJob event. The old and
 * new occupations are stored as given and exposed read-only, and no target object is passed to the
 * base event.
 */
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.Gameplay.Objects.Gardening;

namespace Sims3.Gameplay.Careers
{
    public class TransferCareerEvent : Event
    {
        /// <summary>
        /// Both occupations stay at their defaults here; only the public constructor sets them.
        /// </summary>
        protected TransferCareerEvent() { }

        #region Accessors
        private Occupation mOldCareer;
        private Occupation mNewCareer;
        #endregion

        /// <summary>
        /// Neither occupation is checked for null; the properties return whatever was passed.
        /// </summary>
        public TransferCareerEvent(Sim actor, Occupation oldJob, Occupation newJob) : base(EventTypeId.kCareerTransferJob, actor)
        {
            mOldCareer = oldJob;
            mNewCareer = newJob;
        }

        #region Properties

        public Occupation OldCareer
        {
            get { return mOldCareer; }
        }

        public Occupation NewCareer
        {
            get { return mNewCareer; }
        }
        #endregion
    }
}
