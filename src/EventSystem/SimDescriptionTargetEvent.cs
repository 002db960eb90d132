/*
 * Event whose target is given as a sim description and kept in that form. The base target object
 * is filled only when the description has a created sim.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.EventSystem
{
    public class SimDescriptionTargetEvent : Event
    {
        private IMiniSimDescription mTargetSimDescription;

        protected SimDescriptionTargetEvent()
        {
        }

        /// <summary>
        /// A full SimDescription passes its CreatedSim as the target, and any other
        /// IMiniSimDescription passes null, so listeners should read TargetSimDescription.
        /// </summary>
        public SimDescriptionTargetEvent(EventTypeId id, Sim actor, IMiniSimDescription target)
            : base(id, actor, target is SimDescription ? (target as SimDescription).CreatedSim : null)
        {
            this.mTargetSimDescription = target;
        }

        public IMiniSimDescription TargetSimDescription
        {
            get
            {
                return this.mTargetSimDescription;
            }
        }
    }
}
