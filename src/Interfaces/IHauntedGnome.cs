/*
 * Exposes a float haunting chance and a check for whether haunting can happen.
 */
namespace Sims3.Gameplay.Interfaces
{
	public interface IHauntedGnome
	{
		float GnomeHauntingChance
		{
			get;
		}

		bool CanHaunt();
	}
}
