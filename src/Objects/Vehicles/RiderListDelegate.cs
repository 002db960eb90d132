/*
 * Builds the list of sims riding from startLot to destLot.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Objects.Vehicles;

public delegate List<Sim> RiderListDelegate(Lot startLot, Lot destLot, bool bCheckCurrentLot);
