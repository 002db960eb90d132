/*
 * Holds one shared key string; the class cannot be instantiated.
 */
namespace Sims3.Gameplay
{
	public class FactoryKey
	{
		
		private FactoryKey() { }

		public static readonly string kTradeoff = "Tradeoff";
	}
}
