/*
 * Tags an event with a challenge identifier held as a string. The three constructors differ only
 * in whether an actor and a target object are passed to the base Event. The detailed text appends
 * the identifier after the base lines.
 */
using System;
using System.Text;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	public class ChallengeEvent : Event
	{
		public string ChallengeGuidAsString;
		protected ChallengeEvent()
		{
			return;
		}
		public ChallengeEvent(EventTypeId id, string guid) : base(id)
		{
			this.ChallengeGuidAsString = guid;
		}
		public ChallengeEvent(EventTypeId id, Sim actor, string guid) : base(id, actor)
		{
			this.ChallengeGuidAsString = guid;
		}
		public ChallengeEvent(EventTypeId id, Sim actor, IGameObject target, string guid) : base(id, actor, target)
		{
			this.ChallengeGuidAsString = guid;
		}
		protected override void ToDetailedStringInternal(StringBuilder builder)
		{
			if (builder == null)
			{
				return;
			}
			base.ToDetailedStringInternal(builder);
			builder.AppendLine(string.Format("Guid: {0}", this.ChallengeGuidAsString));
			return;
		}

	}
}
