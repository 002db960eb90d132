using Sims3.Gameplay.Interfaces;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Targets a mini Sim description instead of a game object. The actor goes to the base Event,
	/// and the description is kept separately and exposed read-only.
	/// </summary>
	public class MiniSimDescriptionTargetEvent : Event
	{
		IMiniSimDescription mMiniSimDescription;
		public IMiniSimDescription TargetMiniSimDescription
		{
			get
			{
				return this.mMiniSimDescription;
			}
		}
		protected MiniSimDescriptionTargetEvent()
		{
			return;
		}
		public MiniSimDescriptionTargetEvent(EventTypeId id, IActor actor, IMiniSimDescription target) : base(id, actor)
		{
			this.mMiniSimDescription = target;
		}
	}
}
