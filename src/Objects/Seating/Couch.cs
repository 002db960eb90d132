using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Seating
{
	/// <summary>
	/// A three-seat couch (the decorator's Couch task, ICouch to the sitting posture): its seats, left to right, each
	/// entered from the routing slot of its own number into the containment slot of that number.
	/// </summary>
	public class Couch : MultiSeatObject, ICouch
	{
		[Tunable, TunableComment("Range: 0-10. Description: Comfort the Comfy buff gives a sim sitting on a couch.")]
		private static int kComfyBuffScore = 3;

		public Couch()
		{
			mSeatingGroup = new SeatingGroup();
			mSeatingGroup.AddSeatSetLeftToRight(
				new Seat(this, PartArea.SitLeft, "_left", SitStyle.Living, Slot.ContainmentSlot_0, new Slot[] { Slot.RoutingSlot_0 }, new SitDirection[] { SitDirection.N }),
				new Seat(this, PartArea.SitMiddle, "_middle", SitStyle.Living, Slot.ContainmentSlot_1, new Slot[] { Slot.RoutingSlot_1 }, new SitDirection[] { SitDirection.N }),
				new Seat(this, PartArea.SitRight, "_right", SitStyle.Living, Slot.ContainmentSlot_2, new Slot[] { Slot.RoutingSlot_2 }, new SitDirection[] { SitDirection.N }));
		}

		protected override int ComfyBuffScore
		{
			get { return kComfyBuffScore; }
		}

		protected override string SitInteractionName
		{
			get { return "Gameplay/Objects/Seating/Couch:Sit"; }
		}
	}
}
