/*
 * Keeps an ordered list of seats and maintains their Left and Right links when seats are added at
 * either end or as a left-to-right set, so that for those adders index 0 is the leftmost seat.
 * AddSeatDisconnected appends a seat without touching any links. The lookups find a seat by index,
 * by part area, by slot on a given host or by occupying sim. The whole list can be enumerated or
 * copied out as SitData.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using System.Collections;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects.Seating
{
    [Persistable]
    public class SeatingGroup : IEnumerable<Seat>
    {
        List<Seat> mSeats = new List<Seat>();

        public SeatingGroup() { }

        /// <summary>
        /// Links from leftSeat rightward through existing Right pointers up to rightSeat;
        /// each one is put first without relinking, so the list ends up reversed, rightmost first.
        /// </summary>
        public SeatingGroup(Seat leftSeat, Seat rightSeat)
        {
            for (; leftSeat != null; leftSeat = leftSeat.Right)
            {
                mSeats.Insert(0, leftSeat);
                if (leftSeat == rightSeat)
                    break;
            }
        }

        public List<Seat> Seats => mSeats;

        public void AddSeatDisconnected(Seat seat)
        {
            mSeats.Add(seat);
        }

        public void AddSeatLeft(Seat seat)
        {
            // The new seat becomes the leftmost: it is linked both ways to the current first seat
            // before it is inserted at index 0.
            if (mSeats.Count > 0)
            {
                mSeats[0].Left = seat;
                seat.Right = mSeats[0];
            }
            mSeats.Insert(0, seat);
        }

        public void AddSeatRight(Seat seat)
        {
            if (mSeats.Count > 0)
            {
                // Mirrors AddSeatLeft: the new seat is linked to the last seat and then appended.
                mSeats[mSeats.Count - 1].Right = seat;
                seat.Left = mSeats[mSeats.Count - 1];
            }
            mSeats.Add(seat);
        }

        public void AddSeatSetLeftToRight(params Seat[] seats)
        {
            Seat prevSeat = null;
            for (int i = 0; i < seats.Length; i++)
            {
                if (prevSeat != null)
                {
                    prevSeat.Right = seats[i];
                }
                // The first seat gets Left = null, which clears any earlier link; seats A, B, C
                // give A.Right = B, B.Left = A, B.Right = C and C.Left = B, and C.Right is left as
                // it was.
                seats[i].Left = prevSeat;

                prevSeat = seats[i];
                mSeats.Add(prevSeat);
            }
        }

        public int Count => mSeats.Count;

        public Seat this[int i]
        {
            get
            {
                // An out-of-range index throws IndexOutOfRangeException rather than the list's own
                // exception type.
                if (i >= 0 && i < mSeats.Count)
                    return mSeats[i];

                throw new System.IndexOutOfRangeException();
            }
        }

        public Seat this[PartArea area]
        {
            get
            {
                // The first seat with the area wins, and null is returned when no seat matches.
                for (int i = 0; i < Count; i++)
                    if (this[i].Area == area)
                        return this[i];

                return null;
            }
        }

        public Seat GetSeat(Slot slot, IHasSeatingGroup host)
        {
            // Only seats on the given host count; within each seat the routing slots are checked
            // before the containment slot, and the first match in list order wins.
            foreach (Seat seat in mSeats)
                if (seat.Host == host)
                {
                    foreach (Slot routingSlot in seat.RoutingSlot)
                        if (routingSlot == slot)
                            return seat;

                    if (seat.ContainmentSlot == slot)
                        return seat;
                }
            return null;
        }
        
        public Seat this[Sim sim]
        {
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    Seat seat = this[i];
                    if (seat.ContainedSim == sim)
                    {
                        // A seat that names the sim is skipped when the sim's sitting posture
                        // targets another part; passing null returns the first empty seat.
                        if (sim != null)
                            if (sim.Posture is SittingPosture sitPos && sitPos.Part.Target != seat)
                                continue;

                        return seat;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The Seat array is returned typed as SitData[] through array covariance.
        /// </summary>
        public SitData[] SitDataArray => mSeats.ToArray();

        public IEnumerator<Seat> GetEnumerator() => mSeats.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => mSeats.GetEnumerator();
    }
}
