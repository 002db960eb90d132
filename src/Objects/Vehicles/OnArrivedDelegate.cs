/*
 * Callback for a sim reaching a lot; bFromOnEntered marks calls coming from OnEntered.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Objects.Vehicles;

public delegate bool OnArrivedDelegate(Sim sim, Lot lot, bool bFromOnEntered);
