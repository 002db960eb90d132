/*
 * Declares a map-tagged weather stone that adds its tag to a Sim through a manager.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.MapTags;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IWeatherStone : ISupportMapTags
	{
		void AddMapTagToSim(Sim sim, MapTagManager manager);
	}
}
