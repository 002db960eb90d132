using Sims3.SimIFace;

using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Actors
{
	/// <summary>
	/// This event represents a Sim waking up from a restful rest commodity interaction.
	/// </summary>
	public class WokeUpEvent : Event
	{
		#region Variables
		/// <summary>
		/// Set once in the constructor; the value is read-only afterwards.
		/// </summary>
		float mHoursAsleep = 0.0f;
		
		#endregion
		#region Constructors

		protected WokeUpEvent()
		{
		}

		/// <summary>
		/// The event names no target object, so null is passed.
		/// </summary>
		public WokeUpEvent(Sim actor, float hoursAsleep) : base(EventTypeId.kSimWokeUp, actor, (IGameObject)null)
		{
			mHoursAsleep = hoursAsleep;
		}

		#endregion
		#region Methods
		
		#endregion
		#region Properties
		public float HoursAsleep {
			get {
				return mHoursAsleep;
			}
		}
		#endregion
	}
}
