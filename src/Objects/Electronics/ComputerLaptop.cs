namespace Sims3.Gameplay.Objects.Electronics
{
	/// <summary>
	/// The laptop: a computer a sim carries in the inventory (a career's or a skill's gift, resource "ComputerLaptop").
	/// </summary>
	public class ComputerLaptop : Computer
	{
	}
}
