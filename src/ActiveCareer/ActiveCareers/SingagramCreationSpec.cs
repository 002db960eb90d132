/*
 * Describes one singagram job for a SingerCareer, holding the target sim and a notification
 * string. The lot, start time and availability fields it fills are declared in the base
 * JobCreationSpec. Only the five-argument constructor resolves the lot from its id and sets the
 * timing.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class SingagramCreationSpec : JobCreationSpec
    {
        public SimDescription Target;

        public float mLTRWithSinger;

        public string mNotificationString;

        public SingagramCreationSpec()
        {
        }

        public SingagramCreationSpec(SingerCareer occupation, JobId jobId) : base(occupation, jobId)
        {
        }

        /// <summary>
        /// The two shorter constructors leave Target and the notification string at their defaults.
        /// </summary>
        public SingagramCreationSpec(SingerCareer occupation, JobId jobId, ulong lotId, SimDescription target, string notificationString) : base(occupation, jobId)
        {
            // The lot id is turned into a lot object here, so callers pass only the id.
            mLot = LotManager.GetLot(lotId);
            Target = target;
            // The availability window starts at the moment the spec is built, with 24 stored as
            // its length in hours.
            mStartTime = SimClock.CurrentTime();
            mHoursAvailable = 24;
            mNotificationString = notificationString;
        }
    }
}
