/*
 * SoilRug subclass with only an empty constructor, so it inherits all behaviour from SoilRug.
 */
namespace Sims3.Gameplay.Objects.Decorations.Mimics
{
	public class SoilRug8x8 : SoilRug
	{
		public SoilRug8x8()
		{
		}
	}
}
