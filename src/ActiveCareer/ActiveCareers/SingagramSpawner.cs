/*
 * Saved holder of a singagram creation spec. Spawn may turn that spec into a singagram job for the
 * spec's singer and announce it. It gives up when the target sim is not instantiated, is in a
 * rabbit hole, or lives in the active household, and also when the occupation may not work now. It
 * then scans the active household's singers before creating the job.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	[Persistable]
	public class SingagramSpawner
	{
		private SingagramCreationSpec mSpec;
		public SingagramSpawner()
		{
		}
		public SingagramSpawner(SingagramCreationSpec spec)
		{
			this.mSpec = spec;
		}
		public void Spawn()
		{
			if (this.mSpec.Target.CreatedSim == null || this.mSpec.Target.CreatedSim.SimInRabbitHolePosture)
			{
				return;
			}
			if (!this.mSpec.mOccupation.IsAllowedToWork())
			{
				return;
			}
			if (this.mSpec.Target.CreatedSim.Household == Household.ActiveHousehold)
			{
				return;
			}
			int num = 0;
			foreach (Sim current in Household.ActiveHousehold.Sims)
			{
				SingerCareer singerCareer = current.Occupation as SingerCareer;
				// Marks the spec's own singer. That sim must have a SingerCareer, or nothing is
				// spawned.
				bool flag = current.SimDescription.SimDescriptionId == this.mSpec.mOccupation.OwnerDescription.SimDescriptionId;
				if (flag && singerCareer == null)
				{
					return;
				}
				if (singerCareer != null && singerCareer.Jobs != null)
				{
					foreach (Job current2 in singerCareer.Jobs)
					{
						if (current2 is SingagramJob)
						{
							// Any active-household singer already serving this target blocks a
							// second singagram.
							if ((current2 as SingagramJob).Target.SimDescription.SimDescriptionId == this.mSpec.Target.SimDescriptionId)
							{
								return;
							}
							// Counts the singer's existing singagrams. A Gig held by the singer
							// blocks spawning.
							if (flag)
							{
								num++;
							}
						}
						else if (flag && current2 is Gig)
						{
							return;
						}
					}
				}
			}
			int[] randomJobCounts = this.mSpec.mOccupation.GetCurrentLevelStaticData().RandomJobCounts;
			// A job is created only while that count is below the third entry of the level's
			// RandomJobCounts, and the occupation has no job at the spec's lot.
			if (randomJobCounts != null && num < randomJobCounts[2] && !this.mSpec.mOccupation.HasJobAtLot(this.mSpec.mLot))
			{
				Job job;
				// On success, the singer is notified and the map tags are refreshed so the new
				// job's tag appears.
				if (this.mSpec.mOccupation.TryCreateJobForCustomer(this.mSpec, this.mSpec.mOccupation.GetCurrentLevelStaticData(), out job))
				{
					(job as SingagramJob).ShowSingagramAvailableTNS();
					this.mSpec.mOccupation.UpdateMapTagManager();
				}
			}
		}
	}
}
