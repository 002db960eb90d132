/*
 * Orders five ratings from Terrible (0) to Great (4); kNumRatings, 5, counts them.
 */
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	public enum Rating
	{
		Terrible,
		Bad,
		Neutral,
		Good,
		Great,
		kNumRatings,
		Low = Bad,
		Best = Great
	}
}
