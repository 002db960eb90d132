/*
 * Reports a change to an age option for one species and age, with the amount of change, as a
 * kAgeOptionChange event built with only the event id.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.EventSystem
{
	public class AgeOptionChangeEvent : Event
	{
		public CASAgeGenderFlags Species;
		public CASAgeGenderFlags Age;
		public float Difference;
		protected AgeOptionChangeEvent()
		{
			return;
		}
		public AgeOptionChangeEvent(CASAgeGenderFlags species, CASAgeGenderFlags age, float difference) : base(EventTypeId.kAgeOptionChange)
		{
			this.Species = species;
			this.Age = age;
			this.Difference = difference;
		}

	}
}
