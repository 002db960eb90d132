/*
 * Persistable coin pile with a read-write tuning size and a read-only coin count.
 */
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
	 public interface IAncientCoinPile
	{
		PileTuningSizes CurrentTuningSize
		{
			get;
			set;
		}

		int CoinCount
		{
			get;
		}
	}
}
