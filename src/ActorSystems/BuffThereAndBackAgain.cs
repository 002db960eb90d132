/*
 * Gives a Sim the ThereAndBackAgain trait while this buff is active and decides on removal whether
 * the trait stays. OnAddition adds the trait through the hidden-element path. OnRemoval takes it
 * away unless the Sim's death style is Ranting, in which case the trait outlasts the buff.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Academics;
using Sims3.SimIFace;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffThereAndBackAgain : Buff
	{
		#region BuffInstanceThereAndBackAgain
		public class BuffInstanceThereAndBackAgain : BuffInstance
		{
			public BuffInstanceThereAndBackAgain()
			{
			}
			public BuffInstanceThereAndBackAgain(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
				: base(buff, buffGuid, effectValue, timeoutCount)
			{
			}
			public override BuffInstance Clone()
			{
				return new BuffInstanceThereAndBackAgain(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
			}
		}
		#endregion // BuffInstanceThereAndBackAgain


		 #region Constructor

		 public BuffThereAndBackAgain(Buff.BuffData info) : base(info)
		 {
		 }

		#endregion // Constructor

		#region Overrides

		public override BuffInstance CreateBuffInstance()
		{
			return new BuffInstanceThereAndBackAgain(this, BuffGuid, EffectValue, TimeoutSimMinutes);
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// The trait is added with AddHiddenElement, while removal goes through RemoveElement.
			bm.Actor.TraitManager.AddHiddenElement(TraitNames.ThereAndBackAgain);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			// With DeathStyle Ranting the trait is kept. Any other death style removes it when the
			// buff ends.
			if(bm.Actor.SimDescription.DeathStyle != SimDescription.DeathType.Ranting)
			{
				bm.Actor.TraitManager.RemoveElement(TraitNames.ThereAndBackAgain);
			}
		}

		#endregion // Overrides
	}
}
