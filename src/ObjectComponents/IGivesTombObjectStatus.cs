/*
 * Declares one method that returns status text for a tomb object.
 */
namespace Sims3.Gameplay.ObjectComponents
{
	public interface IGivesTombObjectStatus
	{
		string GetStatusText();
	}
}
