/*
 * SoilRug subclass with only an empty constructor, so it inherits all behaviour from SoilRug.
 */
namespace Sims3.Gameplay.Objects.Decorations.Mimics
{
	public class SoilRug4x4 : SoilRug
	{
		public SoilRug4x4()
		{
		}
	}
}
