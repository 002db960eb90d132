using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Reports a Sim's jockey winnings as an integer under a caller-chosen event id.
	/// </summary>
	public class JockeyEvent : Event
	{
		public int mWinnings;
		private JockeyEvent()
		{
			return;
		}
		public JockeyEvent(EventTypeId id, Sim Actor, int winnings) : base(id, Actor)
		{
			this.mWinnings = winnings;
		}
	}
}
