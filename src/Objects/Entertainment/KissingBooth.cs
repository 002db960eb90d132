using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Objects.Entertainment
{
	/// <summary>
	/// The kissing booth: among the objects a sim can catch a cold from (HealthManager.kSickObjects names its type).
	/// </summary>
	public class KissingBooth : GameObject
	{
	}
}
