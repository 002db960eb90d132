/*
 * Promotes a movie as a film-career task. Each new target gets a situation-specific Promote Movie
 * social with the job owner, and the caller decides whether only adults count. Create builds the
 * situation, and GetPromoteMovieSituation returns the first one among a sim's situations, or null.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Situations
{
	public class PromoteMovieSituation : FilmCareerSituation
	{
		public override TaskId TaskToComplete
		{
			get
			{
				return TaskId.PromoteMovie;
			}
		}

		protected PromoteMovieSituation()
		{
		}

		protected PromoteMovieSituation(Sim promoter, Lot lot, int promotions, bool adultsOnly)
			: base(promoter, lot, promotions, adultsOnly)
		{
		}
		public static PromoteMovieSituation Create(Sim promoter, Lot lot, int promotions, bool adultsOnly)
		{
			PromoteMovieSituation situation;
			situation = new PromoteMovieSituation( promoter, lot, promotions, adultsOnly);
			return situation;
		}
		public static PromoteMovieSituation GetPromoteMovieSituation(Sim sim)
		{
			PromoteMovieSituation situation = null;
			List<Situation> situations = sim.Autonomy.SituationComponent.Situations;
			foreach (Situation sit in situations)
			{
				situation = sit as PromoteMovieSituation;
				if (situation != null)
				{
					return situation;
				}
			}
			return null;
		}

		protected override void AddInteraction(Sim sim)
		{
			SituationSocial.Definition definition = new SituationSocial.Definition("Promote Movie", new string[0], null, false);

			// Unlike the audition, nothing is queued on the target here; the social is only made
			// available.
			AddSituationSpecificInteraction(sim, JobOwner, definition, null, null, null, "Sims3.Gameplay.Autonomy.PromoteMovie+Definition");

		}
	}
}
