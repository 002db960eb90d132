using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Attaches a string key to an event with an actor and a target, exposed read-only through
	/// StringKey.
	/// </summary>
	public class StringEvent : Event
	{
		string mKey;
		protected StringEvent()
		{
			return;
		}
		public StringEvent(EventTypeId id, IActor a, IGameObject target, string inputString) : base(id, a, target)
		{
			this.mKey = inputString;
		}
		public string StringKey
		{
			get
			{
				return this.mKey;
			}
		}

	}
}
