/*
 * Event of type kBoughtProperty, raised for a sim, that carries the PropertyData of the purchase
 * for listeners to read.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.RealEstate
{
	public class BoughtPropertyEvent : Event
	{
		private PropertyData mPropertyData;

		public PropertyData PropertyData => mPropertyData;

		private BoughtPropertyEvent()
		{
		}

		public BoughtPropertyEvent(Sim s, PropertyData data)
			: base(EventTypeId.kBoughtProperty, s)
		{
			mPropertyData = data;
		}
	}
}
