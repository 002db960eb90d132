using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Reports integer income from selling a blog object, with the Sim as actor under a
	/// caller-chosen id.
	/// </summary>
	public class SellBlogObjectEvent : Event
	{
		public int mIncome;
		private SellBlogObjectEvent()
		{
			return;
		}
		public SellBlogObjectEvent(EventTypeId id, Sim Actor, int income) : base(id, Actor)
		{
			this.mIncome = income;
		}
	}
}
