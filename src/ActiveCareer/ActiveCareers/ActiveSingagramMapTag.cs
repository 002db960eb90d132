/*
 * A map tag for an active singagram job that points at the job's target sim rather than at a lot,
 * whose LotId is 0, and is shown at all times. Both constructors set the tag type to
 * ActiveSingagram.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	public class ActiveSingagramMapTag : ActiveCareerMapTag
	{
		public override ObjectGuid ObjectGuid
		{
			get
			{
				return (mJob as SingagramJob).Target.ObjectId;
			}
		}
		public override ulong LotId
		{
			get
			{
				return 0uL;
			}
		}
		protected ActiveSingagramMapTag()
		{
			mType = MapTagType.ActiveSingagram;
		}
		public ActiveSingagramMapTag(Sim owner, Job activeCareerJob) : base(owner, activeCareerJob)
		{
			mType = MapTagType.ActiveSingagram;
		}
		public override bool AlwaysShow
		{
			get
			{
				return true;
			}
		}
	}
}
