/*
 * Lists ten song types, numbered 1 to 10, after Invalid, which is 0.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.TuningValues;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	public enum SingerSongType : ulong
	{
		Invalid,
		ThreeChordRock,
		Disco,
		Boonitz,
		RockBallad,
		CountryPopBallad,
		Rock,
		LoungeJazz,
		HipHop,
		PowerBallad,
		PopDance
	}
}
