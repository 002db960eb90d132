using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// An event that contains information about the interaction from which the event has
	/// been called.
	/// </summary>
	public class SimTargetSocialEvent : Event
	{
		string mSocialName;
		public string SocialName
		{
			get
			{
				return this.mSocialName;
			}
		}
		/// <summary>
		/// Private, so the event can only be built with a social name and both sims.
		/// </summary>
		private SimTargetSocialEvent()
		{
			return;
		}
		/// <summary>
		/// The social name is stored as given and may be null.
		/// </summary>
		public SimTargetSocialEvent(EventTypeId eventId, Sim actor, Sim target, string socialName) : base(eventId, actor, target)
		{
			this.mSocialName = socialName;
		}
	}
}
