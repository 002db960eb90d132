/*
 * Adds no behaviour of its own; every hook comes from BuffTranquil.
 */
namespace Sims3.Gameplay.ActorSystems
{
	public class BuffRejuvinated : BuffTranquil
	{
		public BuffRejuvinated(Buff.BuffData info) : base(info)
		{
		}
	}
}
