/*
 * Reports an occult type for an actor Sim with no target. It keeps the raw 32-bit value together
 * with its decimal text, and the detailed string prints that text.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using System.Text;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.EventSystem
{
    public class BeAnOccultEvent : Event
    {
        private UInt32 mOccultType;
        private string mOccultTypeKey;

        protected BeAnOccultEvent()
        {
        }

        public BeAnOccultEvent(EventTypeId id, Sim actor, UInt32 occultType)
            : base(id, actor)
        {
            mOccultType = occultType;
            // The key is the number's decimal text, so a type of 4 gives "4" rather than a name.
            mOccultTypeKey = occultType.ToString();
        }

        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            // With a null builder neither the base text nor the occult line is written.
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);

                builder.AppendLine(string.Format("Occult: {0}", mOccultTypeKey));
            }
        }

        public UInt32 OccultType
        {
            get
            {
                return mOccultType;
            }
        }

        public string OccultTypeKey
        {
            get
            {
                return mOccultTypeKey;
            }
        }
    }
}
