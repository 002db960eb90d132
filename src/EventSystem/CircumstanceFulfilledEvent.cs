/*
 * Wraps another event when a dynamic challenge circumstance is met for a challenge node. It raises
 * the wrapper as kLhsCheckRequested and copies the wrapped event's actor and target object, along
 * with a Sim or household id.
 */
using System.Text;
using Sims3.Gameplay.DynamicChallenges;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	public class CircumstanceFulfilledEvent : Event
	{
		public Event OriginalEvent;
		public ulong SimOrHouseholdId;
		public DynamicChallengeCircumstance Circumstance;
		public ChallengeNode Node;
		private CircumstanceFulfilledEvent()
		{
			return;
		}
		/// <summary>
		/// originalEvent must be non-null, because its Actor and TargetObject are read in the base
		/// call before the body runs.
		/// </summary>
		public CircumstanceFulfilledEvent(Event originalEvent, DynamicChallengeCircumstance circumstance, ChallengeNode node, ulong id) : base(EventTypeId.kLhsCheckRequested, originalEvent.Actor, originalEvent.TargetObject)
		{
			this.OriginalEvent = originalEvent;
			this.Circumstance = circumstance;
			this.Node = node;
			this.SimOrHouseholdId = id;
		}
		protected override void ToDetailedStringInternal(StringBuilder builder)
		{
			if (builder == null)
			{
				return;
			}
			base.ToDetailedStringInternal(builder);
			builder.AppendLine(string.Format("OriginalEvent: {0}", this.OriginalEvent.ToString()));
		}

	}
}
