/*
 * SoilRug subclass with only an empty constructor, so it inherits all behaviour from SoilRug.
 */
namespace Sims3.Gameplay.Objects.Decorations.Mimics
{
	public class SoilRug1x1Triangle : SoilRug
	{
		public SoilRug1x1Triangle()
		{
		}
	}
}
