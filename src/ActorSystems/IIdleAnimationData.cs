/*
 * Describes one idle animation: whether it may play now, playback under a given jazz state prefix,
 * its jazz state name suffix, and a thought balloon, each taking a distress flag.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
	public interface IIdleAnimationData
	{
		void Play(Sim sim, string jazzStateNamePrefix, bool isDistressIdle);

		bool IsOkToPlayNow(Sim sim, bool isDistressIdle);

		string GetJazzStateNameSuffix();

		void ThoughtBalloon(Sim sim, bool isDistress);
	}
}
