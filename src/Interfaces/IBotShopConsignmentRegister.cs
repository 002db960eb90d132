/*
 * A shopping register told through OnBoughtItem about the customer, the object bought and its
 * cost.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBotShopConsignmentRegister : IShoppingRegister
	{
		void OnBoughtItem(Sim customer, IGameObject obj, int cost);
	}
}
