/*
 * A shopping register told about a purchase, with the customer, the object and its cost.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IConsignmentRegister : IShoppingRegister
	{
		void OnBoughtItem(Sim customer, IGameObject obj, int cost);
	}
}
