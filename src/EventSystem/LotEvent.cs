using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Adds a lot id to an event that has an actor and a target. The id is read-only after
	/// construction.
	/// </summary>
	public class LotEvent : Event
	{
		ulong mLotId;
		protected LotEvent()
		{
			return;
		}
		public LotEvent(EventTypeId id, IActor a, IGameObject target, ulong lotId) : base(id, a, target)
		{
			this.mLotId = lotId;
		}
		public ulong LotId
		{
			get
			{
				return this.mLotId;
			}
		}

	}
}
