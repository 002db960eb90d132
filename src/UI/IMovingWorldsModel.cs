/*
 * Exposes a world name and a furniture-packing choice, set through methods, plus the list of sims
 * and worth figures.
 */
using System.Collections.Generic;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.UI
{
	public interface IMovingWorldsModel
	{
		string WorldName
		{
			get;
		}

		bool PackFurniture
		{
			get;
		}

		List<ISimDescription> GetSims();

		void SetWorldName(string worldName);

		void SetFurnitureHandling(bool packFurniture);

		/// <summary>
		/// The sellFurniture argument selects whether furniture is counted in the lot's worth.
		/// </summary>
		int GetLotWorth(bool sellFurniture);

		int GetRealEstateWorth();
	}
}
