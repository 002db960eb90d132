/*
 * Describes a disgraceful act by a Sim, tagged with the kind of act and optionally an object it
 * was aimed at. The three-argument constructor passes a null target to the four-argument one, so
 * both paths set the action type the same way.
 */
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.CelebritySystem
{
	public class DisgracefulActionEvent : Event
	{
		public DisgracefulActionType DisgracefulActionType;

		public ulong TargetId;

		protected DisgracefulActionEvent() : base()
		{
		}

		public DisgracefulActionEvent( EventTypeId id, Sim actor, DisgracefulActionType disgracefulActionType ) : this( id, actor, null, disgracefulActionType )
		{
		}

		public DisgracefulActionEvent( EventTypeId id, Sim actor, IGameObject target, DisgracefulActionType disgracefulActionType ) : base( id, actor, target )
		{
			DisgracefulActionType = disgracefulActionType;
		}
	}
}
