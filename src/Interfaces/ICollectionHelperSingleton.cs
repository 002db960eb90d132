/*
 * A collection helper that is not a game object. It raises SetHelperSearchType, can refresh,
 * reports its search type and exposes a list of lot ids.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Abstracts;
	using Sims3.SimIFace;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICollectionHelperSingleton
	{
		event SetHelperSearchTypeDelegate SetHelperSearchType;

		void Refresh();

		SpawnerBase.CollectionHelperSearchType GetSearchType();

		List<ulong> LotIds
		{
			get;
		}
	}
}
