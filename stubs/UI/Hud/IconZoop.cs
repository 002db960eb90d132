// Stand-in for the engine UI's icon flight effect: keeps each flight it is asked to show.
using System;
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    // The icon that flies from one screen point to another (e.g. into the inventory tab).
    public static class IconZoop
    {
        public struct Flight
        {
            public UIImage Image;
            public Sims3.SimIFace.Vector2 From;
            public Sims3.SimIFace.Vector2 To;
            public object Target;
            public float Duration;
        }

        public static readonly List<Flight> Flights = new List<Flight>();

        public static void Zoop(WindowBase parent, UIImage image, Sims3.SimIFace.Vector2 from, Sims3.SimIFace.Vector2 to, bool fromWorld, object target, object callback, bool reverse, float duration)
        {
            Flight flight;
            flight.Image = image;
            flight.From = from;
            flight.To = to;
            flight.Target = target;
            flight.Duration = duration;
            Flights.Add(flight);
        }
    }
}
