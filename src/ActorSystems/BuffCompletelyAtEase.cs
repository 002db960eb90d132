/*
 * Adds no behaviour of its own; every hook comes from BuffTranquil.
 */
namespace Sims3.Gameplay.ActorSystems
{
	public class BuffCompletelyAtEase : BuffTranquil
	{
		public BuffCompletelyAtEase(Buff.BuffData info) : base(info)
		{
		}
	}
}
