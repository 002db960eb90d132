/*
 * Orders stages by their time remaining for one interaction, shortest first, with equal times
 * comparing as equal. A stage reporting -1 because it has no estimate therefore sorts ahead of any
 * stage with a real positive time.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Interactions
{
	public class StageComparer : IComparer<Stage>
	{
		private InteractionInstance mInst;

		public StageComparer(InteractionInstance instance)
		{
			mInst = instance;
		}

		#region IComparer<Stage> Members
		public int Compare(Stage x, Stage y)
		{
			float ltime = x.TimeRemaining(mInst);
			float rtime = y.TimeRemaining(mInst);

			if (ltime == rtime)
			{
				return 0;
			}

			// Greater thans scary if the time remaining is negative.
			if (ltime > rtime)
			{
				return 1;
			}
			return -1;
		}
		#endregion
	}
}
