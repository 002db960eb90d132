/*
 * Declares terrarium flags, a call that starts its effects, and creation of an insect object.
 */
namespace Sims3.Gameplay.Interfaces
{
	public interface ITerrarium
	{
		bool IsEdibleByHumans
		{
			get;
		}

		bool IsButterflyTerrarium
		{
			get;
		}

		bool IsNaniteTerrarium
		{
			get;
		}

		void StartVfx();

		IGameObject MakeInsect();
	}
}
