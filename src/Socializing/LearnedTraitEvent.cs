/*
 * Event raised for kLearnedTraitOfOtherSim, holding the trait that an actor learned about a target
 * sim.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Socializing
{
	public class LearnedTraitEvent : SimDescriptionTargetEvent
	{
		private TraitNames mTrait;

        protected LearnedTraitEvent()
        {}

		/// <summary>
		/// The actor learned the trait, and targetSim is the sim it belongs to.
		/// </summary>
		public LearnedTraitEvent( Sim actor, SimDescription targetSim, TraitNames trait )
			: base( EventTypeId.kLearnedTraitOfOtherSim, actor, targetSim )
		{
			mTrait = trait;
		}

		public TraitNames Trait
		{
			get { return mTrait; }
		}
	}
}
