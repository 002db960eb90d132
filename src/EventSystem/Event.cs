/*
 * Records one persistable game event as a type id plus an optional actor and an optional target
 * object. It also derives a lookup key from the actor's object id and can write a one-line text
 * dump for debugging.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using System.Text;

namespace Sims3.Gameplay.EventSystem
{
	[Persistable]
	public class Event
	{
		private EventTypeId mId;
		private IActor mActor;
		private IGameObject mTargetObject;

		protected const int kEventStringBuilderStartingSize = 128;

		public EventTypeId Id => mId;

		public IActor Actor => mActor;

		public IGameObject TargetObject => mTargetObject;

		/// <summary>
		/// Returns zero when there is no actor, otherwise the actor's object id value, so every
		/// event without an actor shares key 0.
		/// </summary>
		public ulong Key
		{
			get
			{
				if (mActor != null)
				{
					return mActor.ObjectId.Value;
				}
				return 0uL;
			}
		}

		/// <summary>
		/// Subclasses override this to append more detail. A null builder is ignored and nothing is
		/// written.
		/// </summary>
		protected virtual void ToDetailedStringInternal(StringBuilder builder)
		{
			if (builder != null)
			{
				builder.AppendLine($"{mId}\tType: {GetType().Name}\tActor: {mActor}\tTarget: {mTargetObject}");
			}
		}

		public string ToDetailedString()
		{
			// The starting capacity is the same value as kEventStringBuilderStartingSize.
			StringBuilder stringBuilder = new StringBuilder(128);
			ToDetailedStringInternal(stringBuilder);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// The parameterless constructor yields kEventNone with no actor and no target.
		/// </summary>
		protected Event() : this(EventTypeId.kEventNone)
		{
		}

		public Event(EventTypeId id)
		{
			mId = id;
			mActor = null;
			mTargetObject = null;
		}

		public Event(EventTypeId id, IActor a)
		{
			mId = id;
			mActor = a;
			mTargetObject = null;
		}

		public Event(EventTypeId id, IActor a, IGameObject target)
		{
			mId = id;
			mActor = a;
			mTargetObject = target;
		}
	}
}
