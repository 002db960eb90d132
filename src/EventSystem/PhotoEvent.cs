using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Raised as kSimTookPhotograph, with the Sim who took it as actor and the photograph kept in a
	/// public field.
	/// </summary>
	public class PhotoEvent : Event
	{
		public IPhotograph Photo;
		protected PhotoEvent()
		{
			return;
		}
		public PhotoEvent(Sim actor, IPhotograph photo) : base(EventTypeId.kSimTookPhotograph, actor)
		{
			this.Photo = photo;
		}
	}
}
