/*
 * Carries a horse competition's type and level on a gameplay event raised for an actor and another
 * sim, and exposes both as read-only properties.
 */
using System;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Skills
{
	public class HorseCompetitionEvent : Event
	{
		private CompetitionType mType;

		private CompetitionLevel mLevel;

		/// <summary>
		/// Parameterless constructor leaves type and level at their enum defaults.
		/// </summary>
		protected HorseCompetitionEvent()
		{
		}

		public HorseCompetitionEvent(Sim actor, Sim otherActor, EventTypeId eventId, CompetitionType type, CompetitionLevel level) : base(eventId, actor, otherActor)
		{
			this.mLevel = level;
			this.mType = type;
		}

		public CompetitionType Type
		{
			get
			{
				return this.mType;
			}
		}

		public CompetitionLevel Level
		{
			get
			{
				return this.mLevel;
			}
		}
	}
}
