using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Reports integer income from selling a remix album, with the Sim as actor under a
	/// caller-chosen id.
	/// </summary>
	public class SellRemixAlbumEvent : Event
	{
		public int mIncome;
		private SellRemixAlbumEvent()
		{
			return;
		}
		public SellRemixAlbumEvent(EventTypeId id, Sim Actor, int income) : base(id, Actor)
		{
			this.mIncome = income;
		}
	}
}
