/*
 * Extends an interaction-object pair with three optional callbacks, for start, completion and
 * failure. Each override calls its callback with the actor and 0, and does nothing when that
 * callback is null. ClearCallbacks drops all three callbacks. Clone builds a new pair with the
 * same interaction, target, tuning and callback delegates.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;

namespace Sims3.Gameplay.Autonomy
{
	public class IopWithCallbacks : InteractionObjectPair
	{
		protected Callback mCallbackOnStart;

		protected Callback mCallbackOnCompletion;

		protected Callback mCallbackOnFailure;

		protected IopWithCallbacks()
		{
		}

		/// <summary>
		/// Passes a null tuning to the protected constructor.
		/// </summary>
		public IopWithCallbacks(InteractionDefinition interaction, IGameObject targetObject, Callback onStart, Callback onComplete, Callback onFail) : this(interaction, targetObject, null, onStart, onComplete, onFail)
		{
		}

		protected IopWithCallbacks(InteractionDefinition interaction, IGameObject targetObject, InteractionTuning tuning, Callback onStart, Callback onComplete, Callback onFail) : base()
		{
			this.Initialize(interaction, targetObject, tuning);
			this.mCallbackOnStart = onStart;
			this.mCallbackOnCompletion = onComplete;
			this.mCallbackOnFailure = onFail;
		}

		public override void CallbackOnStart(Sim actor)
		{
			if (this.mCallbackOnStart != null)
			{
				this.mCallbackOnStart(actor, 0f);
			}
		}

		public override void CallbackOnCompletion(Sim actor)
		{
			if (this.mCallbackOnCompletion != null)
			{
				this.mCallbackOnCompletion(actor, 0f);
			}
		}

		public override void CallbackOnFailure(Sim actor)
		{
			if (this.mCallbackOnFailure != null)
			{
				this.mCallbackOnFailure(actor, 0f);
			}
		}

		public override void ClearCallbacks()
		{
			this.mCallbackOnStart = null;
			this.mCallbackOnCompletion = null;
			this.mCallbackOnFailure = null;
		}

		public override object Clone()
		{
			// The clone holds its own references to the same delegates, so clearing callbacks on
			// one pair leaves the other pair's callbacks in place.
			IopWithCallbacks iopWithCallbacks = new IopWithCallbacks(this.mInteraction, this.mTarget, this.mTuning, this.mCallbackOnStart, this.mCallbackOnCompletion, this.mCallbackOnFailure);
			return iopWithCallbacks;
		}
	}
}
