/*
 * Captures an IPreventSocialization source together with the actor and target Sims so the
 * greyed-out tooltip text can be produced later. GetTooltip asks the source for
 * GreyedOutTooltipText with the stored pair.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.UI.CAS;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Socializing
{
	[Persistable]
	public class GrayedOutTooltipHelperIPS
	{
		public readonly IPreventSocialization mIPS;
		public readonly Sim mActor;
		public readonly Sim mTarget;
		public GrayedOutTooltipHelperIPS()
		{
		}
		public GrayedOutTooltipHelperIPS(IPreventSocialization IPS, Sim actor, Sim target)
		{
			mIPS = IPS;
			mActor = actor;
			mTarget = target;
		}

		public string GetTooltip()
		{
			return mIPS.GreyedOutTooltipText(mActor, mTarget);
		}
	}
}
