/*
 * Bundles the settings used when a sim takes an occupation: a target job, an optional career
 * location, and flags for UI, lessons and jump-start options. The shorter constructors all chain
 * into the four-argument one, which sets the remaining options to false, null or zero.
 */
using System;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Careers
{
    public struct AcquireOccupationParameters
    {
        private OccupationNames mTargetJob;

        public OccupationNames TargetJob
        {
            get
            {
                // Whenever a location with a career is set, that career's Guid takes precedence,
                // so a value assigned through the setter stays hidden.
                if (Location != null && Location.Career != null)
                {
                    return Location.Career.Guid;
                }
                return mTargetJob;
            }
            set
            {
                mTargetJob = value;
            }
        }

        public CareerLocation Location;
        public bool ShowUserInterface;
        public bool TriggerLessons;
        public bool ForceAutomaticChange;
        public bool CharacterImportRequest;
        public bool JumpStartJob;
        public bool GiftPromotionAwards;
        public CareerLevel JumpStartLevel;
        public ulong LotId;

        /// <summary>
        /// The number is formatted as decimal text and parsed back, so a value of 5 gives the enum
        /// value 5 even when no member has that value.
        /// </summary>
        public AcquireOccupationParameters(ulong targetCareer, bool bShowUi, bool bTriggerLessons)
            : this((OccupationNames)Enum.Parse(typeof(OccupationNames), targetCareer.ToString()), null, bShowUi, bTriggerLessons)
        { }

        public AcquireOccupationParameters(OccupationNames targetCareer, bool bShowUi, bool bTriggerLessons)
            : this(targetCareer, null, bShowUi, bTriggerLessons)
        { }

        /// <summary>
        /// The location and its career must be non-null, because the Guid is read before chaining.
        /// </summary>
        public AcquireOccupationParameters(CareerLocation location, bool bShowUi, bool bTriggerLessons)
            : this(location.Career.Guid, location, bShowUi, bTriggerLessons)
        { }

        public AcquireOccupationParameters(OccupationNames targetCareer, CareerLocation location, bool bShowUi, bool bTriggerLessons)
        {
            mTargetJob = targetCareer;
            Location = location;
            ShowUserInterface = bShowUi;
            TriggerLessons = bTriggerLessons;
            CharacterImportRequest = false;
            JumpStartJob = false;
            GiftPromotionAwards = false;
            JumpStartLevel = null;
            ForceAutomaticChange = false;
            LotId = 0;
        }
    }
}
