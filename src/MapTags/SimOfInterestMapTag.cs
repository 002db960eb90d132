/*
 * Map tag for a Sim of interest whose hover text is the Sim's tooltip string rather than its full
 * name.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
	public class SimOfInterestMapTag : MapTag
	{
		public override string HoverText
		{
			get
			{
				Sim sim = Target as Sim;
				return sim.ToTooltipString();
			}
		}

		protected SimOfInterestMapTag()
		{
		}

		public SimOfInterestMapTag(Sim target, Sim owner)
			: base(target, owner)
		{
			mType = MapTagType.SimOfInterest;
		}
	}
}
