/*
 * Base for the marine life behavior states: each state holds its owner, does its work in Run, and
 * moves the owner on by requesting another state.
 */
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Abstracts
{
	[Persistable]
	public abstract class MarineLifeState
	{
		protected MarineLifeBase mOwner;

		public abstract MarineLifeStateType StateType
		{
			get;
		}

		public abstract void Run();

		protected MarineLifeState()
		{
		}

		public MarineLifeState(MarineLifeBase owner)
		{
			this.mOwner = owner;
			// Each new state begins with the owner's routing not canceled.
			this.mOwner.mRoutingCanceled = false;
		}

		public virtual void WanderRoutePrePlanning()
		{
		}
	}
}
