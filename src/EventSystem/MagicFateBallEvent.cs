using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
	/// <summary>
	/// Carries a fate ball response as an untyped object and a question type number. The three
	/// constructors differ only in whether an actor and a target reach the base Event, and both
	/// fields are public and writable.
	/// </summary>
	public class MagicFateBallEvent : Event
	{
		public object Response;
		public ulong QuestionType;
		protected MagicFateBallEvent()
		{
			return;
		}
		public MagicFateBallEvent(EventTypeId id, object response, ulong questionType) : base(id)
		{
			this.Response = response;
			this.QuestionType = questionType;
		}
		public MagicFateBallEvent(EventTypeId id, Sim actor, object response, ulong questionType) : base(id, actor)
		{
			this.Response = response;
			this.QuestionType = questionType;
		}
		public MagicFateBallEvent(EventTypeId id, Sim actor, IGameObject target, object response, ulong questionType) : base(id, actor, target)
		{
			this.Response = response;
			this.QuestionType = questionType;
		}
	}
}
