/*
 * Declares a carpool-car init-parameter type that adds no members to ObjectInitParameters.
 */
using static Sims3.SimIFace.Simulator;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class CarpoolCarInitParams : ObjectInitParameters
	{
	}
}
