/*
 * Declares the Awkward buff as a plain Buff subclass that adds no behavior of its own beyond
 * passing its buff data to the base constructor.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffAwkward : Sims3.Gameplay.ActorSystems.Buff
    {
        public BuffAwkward(BuffData info) : base(info) {}
    }
}
