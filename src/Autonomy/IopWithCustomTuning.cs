/*
 * Pairs an interaction with a target under a given tuning. It keeps the tuning's full interaction
 * name and a target type so that PersistPostLoad can look the tuning up again after loading.
 */
using System;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Autonomy
{
	public class IopWithCustomTuning : InteractionObjectPair
	{
		private string mInteractionName;

		private Type mTargetType;

		private IopWithCustomTuning()
		{
		}

		public IopWithCustomTuning(InteractionDefinition interaction, IGameObject targetObject, InteractionTuning tuning, Type targetObject2Type) 
			: base(interaction, targetObject, tuning)
		{
			this.mInteractionName = tuning.FullInteractionName;
			this.mTargetType = targetObject2Type;
		}

		public override void PersistPostLoad()
		{
			// If the name is empty or the type is null, the loaded tuning is left as it is.
			if (!String.IsNullOrEmpty(this.mInteractionName) && this.mTargetType != null)
			{
				this.mTuning = AutonomyTuning.GetTuning(this.mInteractionName, this.mTargetType);
			}
			base.PersistPostLoad();
		}

		public override object Clone()
		{
			return new IopWithCustomTuning(this.mInteraction, this.mTarget, this.mTuning, this.mTargetType);
		}
	}
}
