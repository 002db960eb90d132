/*
 * Carries the event type and acting Sim together with a celebrity-points amount, so event
 * listeners can read how many points an activity was worth; the amount is fixed at construction
 * and cannot be changed afterwards.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.CelebritySystem
{
	public class CelebrityActivityEvent : Event
	{
		uint mCelebrityPoints;

		public uint CelebrityPoints
		{
			get
			{
				return mCelebrityPoints;
			}
		}

		protected CelebrityActivityEvent() : base()
		{
		}

		/// <summary>
		/// Stores the points as given; because the type is uint, the value can never be negative.
		/// </summary>
		public CelebrityActivityEvent( EventTypeId id, Sim actor, uint celebrityPoints ) : base( id, actor )
		{
			mCelebrityPoints = celebrityPoints;
		}
	}
}
