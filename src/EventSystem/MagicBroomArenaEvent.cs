using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Reports a broom arena ride with a Sim actor and a target object, carrying a ride type number
	/// and whether tipping occurred.
	/// </summary>
	public class MagicBroomArenaEvent : Event
	{
		public ulong mRideType;
		public bool mTipping;
		private MagicBroomArenaEvent()
		{
			return;
		}
		public MagicBroomArenaEvent(EventTypeId id, Sim Actor, IGameObject Target, ulong rideType, bool tipping) : base(id, Actor, Target)
		{
			this.mRideType = rideType;
			this.mTipping = tipping;
		}
	}
}
