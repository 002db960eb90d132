/*
 * Result codes numbered from zero, so NoError is the default value.
 */
using Sims3.UI;

namespace Sims3.Gameplay.UI
{
	public enum ErrorCodes
	{
		NoError,
		Cancelled,
		NotEnoughPoints,
		ItemNoLongerOnSale,
		UnknownError,
		AlreadyOwned,
		PointsChanged
	}
}
