using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Objects.Styling
{
	/// <summary>
	/// The salon's styling station: a salon lot holding one makes the stylist active career available there
	/// (Stylist.IsStylistActiveCareerAvailable), and the stylist's first jobs come only to lots that hold one.
	/// </summary>
	public class StylingStation : GameObject, IStylingStation
	{
	}
}
