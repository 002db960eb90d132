/*
 * Event about a Sim's occupation: the Sim description comes from the occupation's owner, the guid
 * interfaces return the occupation and its Guid, and the detailed text adds career name and level.
 */
using System;
using System.Text;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.EventSystem
{
	public class CareerEvent : SimDescriptionEvent, IHasIHasGuid<OccupationNames>, IHasGuid<OccupationNames>
	{
		public Occupation Career;

		protected CareerEvent()
		{
		}

		public CareerEvent(EventTypeId id, Occupation career)
			: this(id, career, null)
		{
		}

		/// <summary>
		/// career must not be null, because its OwnerDescription is read in the base call.
		/// </summary>
		public CareerEvent(EventTypeId id, Occupation career, IGameObject target)
			: base(id, career.OwnerDescription, target)
		{
			Career = career;
		}

		protected override void ToDetailedStringInternal(StringBuilder builder)
		{
			if (builder != null)
			{
				base.ToDetailedStringInternal(builder);
				// This line is appended after the base event's detailed text.
				builder.AppendLine(string.Format("Occupation: {0}\tLevel: {1}", Career.CareerName, Career.Level));
			}
		}

		public OccupationNames Guid
		{
			get
			{
				// Returns the occupation's Guid, so Career must be set.
				return Career.Guid;
			}
		}

		public IHasGuid<OccupationNames> HasGuidObject
		{
			get
			{
				return Career;
			}
		}
	}
}
