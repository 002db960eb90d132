/*
 * Guid event that also keeps the object the identifier came from. The Guid is copied from
 * hasGuidObject during construction, so hasGuidObject must be non-null, and since T is a struct,
 * later changes to the object's Guid do not reach this event's Guid.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Utilities;
    using System;

    public class HasGuidEvent<T> : GuidEvent<T>, IHasIHasGuid<T>, IHasGuid<T> where T : struct, IConvertible
    {
        private IHasGuid<T> mHasGuidObject;

        protected HasGuidEvent()
        {
        }

        public HasGuidEvent(EventTypeId id, IActor a, IHasGuid<T> hasGuidObject)
            : base(id, a, hasGuidObject.Guid)
        {
            this.mHasGuidObject = hasGuidObject;
        }

        public IHasGuid<T> HasGuidObject
        {
            get
            {
                return this.mHasGuidObject;
            }
        }
    }
}
