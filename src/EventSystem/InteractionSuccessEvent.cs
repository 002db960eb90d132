using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Reports a successful interaction under a caller-chosen id. It keeps the interaction-object
	/// pair alongside the actor and the target passed to the base Event.
	/// </summary>
	public class InteractionSuccessEvent : Event
	{
		InteractionObjectPair mIOP;
		public InteractionObjectPair IOP
		{
			get
			{
				return this.mIOP;
			}
		}
		protected InteractionSuccessEvent()
		{
			return;
		}
		public InteractionSuccessEvent(EventTypeId id, IActor a, IGameObject target, InteractionObjectPair iop) : base(id, a, target)
		{
			this.mIOP = iop;
		}
	}
}
