/*
 * Defines two fishing event payloads: one carries the caught Fish as the event target plus the
 * bait name, the other a water type and elapsed minutes.
 */
#region Event types


using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Objects.Fishing
{
	public class CaughtFishEvent : Event
	{
		private string mBaitUsed;
		protected CaughtFishEvent()
		{
		}
		public CaughtFishEvent(EventTypeId id, IActor a, Fish f, string baitUsed)
			: base(id, a, f)
		{
			this.mBaitUsed = baitUsed;
		}
		public string BaitUsed
		{
			get
			{
				return this.mBaitUsed;
			}
		}
	}
	public class FishingLoopEvent : TimePassedEvent
	{
		private WaterTypes mWaterType;
		protected FishingLoopEvent()
		{
		}
		/// <summary>
		/// Passes null as the target object, so only the actor, water type and minutes describe
		/// each loop tick.
		/// </summary>
		public FishingLoopEvent(EventTypeId id, IActor a, WaterTypes w, float minutesPassed)
			: base(id, a, null, minutesPassed)
		{
			this.mWaterType = w;
		}
		public WaterTypes WaterType
		{
			get
			{
				return this.mWaterType;
			}
		}
	}
}
#endregion
