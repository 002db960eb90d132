using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Requests a cause and effect world state for a sim.
	/// </summary>
	public class CauseEffectEvent : Event
	{
		/// <summary>
		/// The MAX value stays only when the parameterless constructor is used.
		/// </summary>
		CauseEffectWorldState mRequestedCauseEffectWorldState = CauseEffectWorldState.MAX_CauseEffectWorldState;
		/// <summary>
		/// Defaults to true, so the three-argument constructor always asks for the social to be
		/// pushed.
		/// </summary>
		bool mPushSocial = true;
		/// <summary>
		/// Gets the requested cause and effect world state.
		/// </summary>
		public CauseEffectWorldState RequestedCauseEffectWorldState
		{
			get
			{
				return this.mRequestedCauseEffectWorldState;
			}
		}
		/// <summary>
		/// Gets the should push social.
		/// </summary>
		/// <value>The should push social.</value>
		public bool ShouldPushSocial
		{
			get
			{
				return this.mPushSocial;
			}
		}
		protected CauseEffectEvent()
		{
			return;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="T:Sims3.Gameplay.EventSystem.CauseEffectEvent" /> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="actor">The actor.</param>
		/// <param name="requestedCauseEffectWorldState">State of the requested cause and effect world.</param>
		public CauseEffectEvent(EventTypeId id, Sim actor, CauseEffectWorldState requestedCauseEffectWorldState) : base(id, actor)
		{
			this.mRequestedCauseEffectWorldState = requestedCauseEffectWorldState;
		}

		/// <summary>
		/// Lets the raiser turn off pushing the social.
		/// </summary>
		public CauseEffectEvent(EventTypeId id, Sim actor, CauseEffectWorldState requestedCauseEffectWorldState, bool pushSocial) : base(id, actor)
		{
			this.mRequestedCauseEffectWorldState = requestedCauseEffectWorldState;
			this.mPushSocial = pushSocial;
		}
	}
}
