/*
 * Records a sim leaving an occupation, together with the reason, as a kLeftJob event. The acting
 * sim is taken from the occupation owner's description. The detailed string adds the reason and
 * the career after the base event's text.
 */
using System.Text;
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
    public class LeftJobEvent : Event
    {
        /// <summary>
        /// Leaves the reason and the career at their defaults; only the public constructor fills
        /// them.
        /// </summary>
        protected LeftJobEvent() { }

        private Career.LeaveJobReason mReason;

        #region Accessors
        private Occupation mCareer;
        #endregion

        /// <summary>
        /// The occupation must be non-null, because its OwnerDescription is read to find the acting
        /// sim, and no target object is passed.
        /// </summary>
        public LeftJobEvent(Occupation c, Career.LeaveJobReason reason)
            : base(EventTypeId.kLeftJob, c.OwnerDescription.CreatedSim, null)
        {
            mCareer = c;
            mReason = reason;
        }

        #region Properties
        public Career.LeaveJobReason Reason
        {
            get { return mReason; }
        }

        public Occupation Career
        {
            get { return mCareer; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// A null builder returns early, so no base text is written either. Otherwise the base text
        /// comes first and then one tab-separated Reason/Career line.
        /// </summary>
        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            if (builder == null)
                return;

            base.ToDetailedStringInternal(builder);

            builder.AppendLine(string.Format("Reason: {0}\tCareer: {1}", mReason.ToString(), mCareer.ToString()));
        }
        #endregion
    }
}
