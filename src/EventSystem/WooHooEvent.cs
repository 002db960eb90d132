using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Records the object used between two Sims: a bed through one constructor or any game object
	/// through the other. Each constructor assigns only one of BedUsed and ObjectUsed and leaves
	/// the other null.
	/// </summary>
	public class WooHooEvent : Event
	{
		public IBed BedUsed;
		public IGameObject ObjectUsed;
		protected WooHooEvent()
		{
			return;
		}
		public WooHooEvent(EventTypeId idType, Sim actor, Sim target, IBed bedUsed) : base(idType, actor, target)
		{
			this.BedUsed = bedUsed;
		}
		public WooHooEvent(EventTypeId idType, Sim actor, Sim target, IGameObject objUsed) : base(idType, actor, target)
		{
			this.ObjectUsed = objUsed;
		}

	}
}
