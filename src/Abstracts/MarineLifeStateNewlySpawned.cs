/*
 * Entry state for a freshly spawned marine life object; it does no work of its own and moves the
 * owner straight into Wander, which then follows the owner's active route or departs.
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
	public class MarineLifeStateNewlySpawned : MarineLifeState
	{
		public override MarineLifeStateType StateType
		{
			get
			{
				return MarineLifeStateType.NewlySpawned;
			}
		}

		protected MarineLifeStateNewlySpawned()
		{
		}

		public MarineLifeStateNewlySpawned(MarineLifeBase owner)
			: base(owner)
		{
		}

		public override void Run()
		{
			this.mOwner.RequestState(MarineLifeStateType.Wander);
		}
	}
}
