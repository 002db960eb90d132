/*
 * Incremental event that also carries a BandSkill instance. IncrementalEvent stores the amount,
 * and the skill reference is fixed at construction and read through BandSkill.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Skills;

    public class BandIncrementalEvent : IncrementalEvent
    {
        private BandSkill mBandSkill;

        protected BandIncrementalEvent()
        {
        }

        public BandIncrementalEvent(EventTypeId id, IActor a, IGameObject target, float increment, BandSkill bandSkill)
            : base(id, a, target, increment)
        {
            this.mBandSkill = bandSkill;
        }

        public BandSkill BandSkill
        {
            get
            {
                return this.mBandSkill;
            }
        }

    }
}
