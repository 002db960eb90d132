/*
 * Restores the default ambient sounds, or adds ambient sounds by name.
 */
namespace Sims3.Gameplay.Interfaces
{
	using System.Runtime.CompilerServices;

	public interface IChangeRabbitHoleAmbientSounds
	{
		void AddDefaultAmbientSounds();

		void AddAmbientSounds(string[] soundNames);
	}
}
