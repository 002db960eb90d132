/*
 * Plays a delayed reaction: React stores the sim, target and reaction in a new Reactor and sets a
 * never-persisted alarm after a random stagger in seconds. The alarm's callback has the sim play
 * Cheer toward the target together with the given reaction.
 */
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Services
{
	public class Reactor
	{
		Sim Sim;
		Sim Target;
		ReactionTypes Reaction;
		
		public static void React(Sim sim, Sim target, ReactionTypes reaction)
		{
			Reactor r = new Reactor();
			r.Sim = sim;
			r.Target = target;
			r.Reaction = reaction;

			AlarmManager.Global.AddAlarm(RandomUtil.GetFloat(PerformerBase.kReactionStaggerTimeInSimSeconds), TimeUnit.Seconds, new AlarmTimerCallback(r.Callback), "Reactor Callback", AlarmType.NeverPersisted, sim);
		}

		private void Callback()
		{
			Sim.PlayReaction(Target, ReactionTypes.Cheer, Reaction);
		}
	}
}
