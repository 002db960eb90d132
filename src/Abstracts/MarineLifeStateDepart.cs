/*
 * Departure step: off a diving lot the creature is destroyed at once; otherwise it follows its
 * existing active route if that route planned successfully, and in either case then requests
 * Destroy.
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
	public class MarineLifeStateDepart : MarineLifeState
	{
		public override MarineLifeStateType StateType
		{
			get
			{
				return MarineLifeStateType.Depart;
			}
		}

		protected MarineLifeStateDepart()
		{
		}

		public MarineLifeStateDepart(MarineLifeBase owner)
			: base(owner)
		{
		}

		public override void Run()
		{
			if (!this.mOwner.LotCurrent.IsDivingLot)
			{
				this.mOwner.RequestState(MarineLifeStateType.Destroy);
				return;
			}
			bool doingDepart = false;
			// No new route is planned here; only a route planned earlier and marked as succeeded
			// is followed.
			if (this.mOwner.mActiveRoute != null && this.mOwner.mActiveRoute.PlanResult.Succeeded())
			{
				doingDepart = this.mOwner.DoRoute(this.mOwner.mActiveRoute);
			}
			this.mOwner.RequestState(MarineLifeStateType.Destroy);
		}
	}
}
