using System;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Autonomy
{
	/// <summary>
	/// Combines custom tuning that is looked up again after loading with start, completion and
	/// failure callbacks.
	/// </summary>
	public class IopWithCallbacksAndCustomTuning : IopWithCallbacks
	{
		private string mInteractionName;

		private Type mTargetType;

		private IopWithCallbacksAndCustomTuning()
		{
		}

		/// <summary>
		/// Create an "Interaction Object Pair" that uses custom tuning and callbacks.
		/// </summary>
		/// <param name="interaction">The interaction.</param>
		/// <param name="targetObject">An instance of the object type, or null, that the interaction
		/// can be applied to.</param>
		/// <param name="tuning">The tuning for the interaction to use instead of its normal one.</param>
		/// <param name="targetObject2Type">The type of object the tuning is looked up for when loading.</param>
		public IopWithCallbacksAndCustomTuning(InteractionDefinition interaction, IGameObject targetObject, InteractionTuning tuning, Type targetObject2Type,
			Callback onStart, Callback onComplete, Callback onFail) : base(interaction, targetObject, tuning, onStart, onComplete, onFail)
		{
			// Tuning must not be null; its full name is the key used again after loading.
			this.mInteractionName = tuning.FullInteractionName;
			this.mTargetType = targetObject2Type;
		}

		public override void PersistPostLoad()
		{
			// Both the name and the type must be present, or the tuning loaded with the pair is
			// kept.
			if (!String.IsNullOrEmpty(this.mInteractionName) && this.mTargetType != null)
			{
				this.mTuning = AutonomyTuning.GetTuning(this.mInteractionName, this.mTargetType);
			}
			// The base post-load step runs after the tuning has been swapped, so it sees the
			// looked-up tuning.
			base.PersistPostLoad();
		}

		public override object Clone()
		{
			// The copy keeps the target type, so it can look the tuning up again after loading.
			return new IopWithCallbacksAndCustomTuning(this.mInteraction, this.mTarget, this.mTuning, this.mTargetType, 
				this.mCallbackOnStart, this.mCallbackOnCompletion, this.mCallbackOnFailure);
		}
	}
}
