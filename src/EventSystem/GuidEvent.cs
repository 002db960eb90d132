/*
 * Generic event that carries a value-type identifier T, fixed at construction and exposed through
 * IHasGuid<T>. The three-argument constructor forwards to the four-argument one with a null
 * target.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Utilities;
    using System;
    using System.Text;

    public class GuidEvent<T> : Event, IHasGuid<T> where T : struct, IConvertible
    {
        private T mGuid;

        protected GuidEvent()
        {
        }

        public GuidEvent(EventTypeId id, IActor a, T guid)
            : this(id, a, null, guid)
        {
        }

        public GuidEvent(EventTypeId id, IActor a, IGameObject target, T guid)
            : base(id, a, target)
        {
            this.mGuid = guid;
        }

        /// <summary>
        /// After the base details, appends a line with the identifier's ToString text. Nothing is
        /// written for a null builder.
        /// </summary>
        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);
                builder.AppendLine(string.Format("Guid: {0}", this.mGuid.ToString()));
            }
        }

        public T Guid
        {
            get
            {
                return this.mGuid;
            }
        }

    }
}
