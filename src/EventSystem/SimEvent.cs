/*
 * Several small event types, each storing its constructor arguments for readers. They carry a
 * transmogrifier Sim with two Sim descriptions, a scuba diving skill, a competition level with a
 * finish state, an installed trait chip name, or a time statue type. Some fix their own event id;
 * the others take it from the caller.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.EventSystem
{
    public class TransmogrifyEvent : Event
    {
        public SimDescription mSimA;
        public SimDescription mSimB;
        public SimDescription mTransmogrifier;

        protected TransmogrifyEvent()
        { }
        /// <summary>
        /// Raised under the kAppChangeRelationship id, so it reaches code that handles that id. The
        /// transmogrifier's SimDescription is read here, so the Sim must not be null.
        /// </summary>
        public TransmogrifyEvent(Sim transmogrifier, SimDescription a, SimDescription b)
            : base(EventTypeId.kAppChangeRelationship, transmogrifier)
        {
            mSimA = a;
            mSimB = b;
            mTransmogrifier = transmogrifier.SimDescription;
        }
    }

    public class ScubaLifetimeEvent : Event
    {
        private ScubaDivingSkill mSkill;

        public ScubaDivingSkill Skill
        {
            get
            {
                return mSkill;
            }
        }

        private ScubaLifetimeEvent()
        { }

        /// <summary>
        /// The id is fixed to kCheckDeepSeaLifetime, and the skill is exposed read-only.
        /// </summary>
        public ScubaLifetimeEvent(Sim Actor, ScubaDivingSkill skill)
            : base(EventTypeId.kCheckDeepSeaLifetime, Actor)
        {
            mSkill = skill;
        }
    }

    public class ServoCompetitionEvent : Event
    {
        public CompetitionLevel mCompetitionLevel;
        public int mFinishState;

        protected ServoCompetitionEvent()
        { }
        /// <summary>
        /// The caller chooses the event id, and the finish state is stored as an int without
        /// checks.
        /// </summary>
        public ServoCompetitionEvent(EventTypeId eventType, Sim Actor, CompetitionLevel competitionLevel, int finishState)
            : base(eventType, Actor)
        {
            mCompetitionLevel = competitionLevel;
            mFinishState = finishState;
        }
    }

    public class TraitChipEvent : Event
    {
        public TraitChipName installedChip;

        protected TraitChipEvent()
        { }
        /// <summary>
        /// Only the chip's name is kept, so a null chip throws here; the second overload takes the
        /// name directly.
        /// </summary>
        public TraitChipEvent(EventTypeId eventType, Sim Actor, Sim Target, TraitChip chip)
            : base(eventType, Actor, Target)
        {
            installedChip = chip.TraitChipName;
        }
        public TraitChipEvent(EventTypeId eventType, Sim Actor, Sim Target, TraitChipName chip)
            : base(eventType, Actor, Target)
        {
            installedChip = chip;
        }
    }

    public class TimeStatueEvent : Event
    {
        public TimeStatueType mTimeStatueType;

        protected TimeStatueEvent()
        { }
        /// <summary>
        /// The caller chooses the id; actor, target and statue type are stored as given.
        /// </summary>
        public TimeStatueEvent(EventTypeId eventType, Sim Actor, Sim Target, TimeStatueType statueType)
            : base(eventType, Actor, Target)
        {
            mTimeStatueType = statueType;
        }
    }

}
