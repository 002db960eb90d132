/*
 * Final step for a marine life object: it flags the owner as Destroying and starts fading it out.
 */
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;

namespace Sims3.Gameplay.Abstracts
{
	public class MarineLifeStateDestroy : MarineLifeState
	{
		public override MarineLifeStateType StateType
		{
			get
			{
				return MarineLifeStateType.Destroy;
			}
		}

		protected MarineLifeStateDestroy()
		{
		}

		public MarineLifeStateDestroy(MarineLifeBase owner)
			: base(owner)
		{
		}

		public override void Run()
		{
			// The flag is set first because the other states' route callbacks check Destroying and
			// stop pre-planning once it is true.
			this.mOwner.Destroying = true;
			this.mOwner.FadeOut(false, true, 1f);
		}
	}
}
