/*
 * Holds the parameters for creating a job: an occupation ID and job ID fixed at construction, plus
 * public fields for the customer type, lot, rabbit hole, destination type, start time and
 * available hours. JobStaticData looks up the job's static data on first use and caches it.
 */
using System;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Services;

using Sims3.Gameplay.CAS;

using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;

using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace.CAS;


namespace Sims3.Gameplay.Careers
{
    [Persistable]
    public class JobCreationSpec
    {
        public readonly OccupationNames mOccupationId;
        public readonly JobId mJobId;
        public Occupation mOccupation;
        public JobCustomerType mCustomerType;
        public Lot mLot;

        public RabbitHole mRabbitHole;

        public JobDestinaitonType mJobDestinationType;
        public DateAndTime mStartTime;
        public int mHoursAvailable;


        protected JobCreationSpec() { }

        public JobCreationSpec( Occupation occupation, JobId jobId )
        {
            this.mOccupation = occupation;
            // A null occupation gives an occupation ID of 0.
            this.mOccupationId = (OccupationNames)(occupation != null ? occupation.Guid : 0);
            this.mJobId = jobId;
        }

        /// <summary>
        /// Leaves mOccupation null; only the IDs are known.
        /// </summary>
        public JobCreationSpec( OccupationNames occupationId, JobId jobId )
        {
            this.mOccupationId = occupationId;
            this.mJobId = jobId;
        }

        private JobStaticData mJobStaticData;
        public JobStaticData JobStaticData
        {
            get
            {
                // The lookup runs only when both IDs are set. Otherwise null is returned and the
                // lookup is tried again on the next access, because the cache stays empty.
                if (mJobStaticData == null)
                {
                    if ((this.mOccupationId != OccupationNames.Undefined) && (this.mJobId != 0))
                    {
                        mJobStaticData = Occupation.GetJobStaticData(this.mOccupationId, this.mJobId);
                    }
                }
                return mJobStaticData;
            }
        }
    }
}
